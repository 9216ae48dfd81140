using System.Collections.Generic;
using Characters.Action;

namespace Data
{
    /// <summary>
    /// A row of table "status_effects": Atk and Def are StatusEff multipliers (1 = unchanged); the
    /// Start and End queues ("-" = none) make and undo its other changes.
    /// </summary>
    public class StatusAddEffInfo
    {
        public string Key;
        public int Priority;
        public float Time;
        public float Atk;
        public float Def;
        public List<ActionElement> Start;
        public List<ActionElement> End;

        public StatusAddEffInfo(Dictionary<string, string> row)
        {
            Key = row["Key"];
            Priority = int.Parse(row["Priority"]);
            Time = DataManager.ToFloat(row["Time"]);
            Atk = DataManager.ToFloat(row["Atk"]);
            Def = DataManager.ToFloat(row["Def"]);
            Start = ActionElement.Load(row["Start"]);
            End = ActionElement.Load(row["End"]);
        }
    }
}
