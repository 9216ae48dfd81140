namespace Data.CoolTime
{
    // One cooldown slot: over shows the time left, icon whether the MP suffices.
    public class CoolTimeData
    {
        public UISprite Over;
        public UISprite Icon;
        public float CoolTime;
        public float MP;
        public float Timer;
        public int OverHeight;

        public CoolTimeData(UISprite over, UISprite icon)
        {
            Over = over;
            Icon = icon;
            OverHeight = over.height;
        }
    }
}
