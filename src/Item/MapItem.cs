using UnityEngine;

namespace Item
{
    /// <summary>
    /// The loot a last enemy drops: a placeholder object where its body ended up.
    /// </summary>
    public class MapItem : MonoBehaviour
    {
        public static MapItem Create(Chr chr, Vector3 pos)
        {
            GameObject obj = new GameObject("map_item_" + chr.Status.Name);
            obj.transform.position = pos;
            return obj.AddComponent<MapItem>();
        }
    }
}
