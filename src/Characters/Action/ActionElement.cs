using System;
using System.Collections.Generic;
using Data;

namespace Characters.Action
{
    /// <summary>
    /// One timed step of an action queue: table "actions" (Key, Time, Type, Args), one row per step.
    /// </summary>
    public class ActionElement
    {
        public float Time;
        public string Type;
        public string[] Args;

        /// <summary>
        /// The steps of a queue in row order; null for an empty or "-" key, or a key with no rows.
        /// </summary>
        public static List<ActionElement> Load(string queueKey)
        {
            if (string.IsNullOrEmpty(queueKey) || queueKey == "-")
            {
                return null;
            }
            List<ActionElement> queue = null;
            foreach (Dictionary<string, string> row in DataManager.LoadTable("actions"))
            {
                if (row["Key"] != queueKey)
                {
                    continue;
                }
                if (queue == null)
                {
                    queue = new List<ActionElement>();
                }
                queue.Add(new ActionElement
                {
                    Time = DataManager.ToFloat(row["Time"]),
                    Type = row["Type"],
                    Args = row["Args"].Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries)
                });
            }
            return queue;
        }
    }
}
