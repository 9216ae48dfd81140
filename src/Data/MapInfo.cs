using System.Collections.Generic;

namespace Data
{
    public class MapInfo
    {
        public string SceneName;
        public AttributeValue.AttrType Attr;
        // One array of chr ids per wave.
        public List<string[]> WaveList = new List<string[]>();
        // Characters that fall below it die; the battle sets it from the map's bottom_point.
        public float AreaBottom = -100f;
    }
}
