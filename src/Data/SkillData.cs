namespace Data
{
    // One skill of the skill tree: Col is its 0-based row, Progress how far along the row's line it is.
    public class SkillData
    {
        public string Key;
        public int Point;
        public int Col;
        public float Progress;
        public bool IsCanUnlock;
        public SkillData NextSkillData;
    }
}
