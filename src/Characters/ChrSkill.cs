/*
 * Builds runnable skills from the skill keys of a ChrStatus, looking each key up in the skills
 * table once, during Init.
 */
using System.Collections.Generic;
using Characters.Action;
using Data;

namespace Characters
{
    /// <summary>
    /// A character's skills from table "skills" (Key, Actions, CoolTime, MP). Slot 0 is the normal
    /// attack, 1..3 the player's Skill1..3.
    /// </summary>
    public class ChrSkill
    {
        public class Skill
        {
            public List<ActionElement> Actions;
            public float CoolTime;
            public float MP;
        }

        /// <summary>
        /// Holds four entries after Init; on non-players, slots 1 to 3 stay null.
        /// </summary>
        public Skill[] Slots;
        public Skill Damage;
        public Skill Ded;
        public Skill FallDed;
        public Skill Extinction;

        public void Init(ChrStatus status, bool isPlayer)
        {
            Slots = new Skill[4];
            Slots[0] = _Load(status.AtkSkill);
            // Only the player uses skill buttons; the AI attacks with slot 0.
            if (isPlayer)
            {
                Slots[1] = _Load(status.Skill1);
                Slots[2] = _Load(status.Skill2);
                Slots[3] = _Load(status.Skill3);
            }
            Damage = _Load(status.DamageSkill);
            Ded = _Load(status.DedSkill);
            FallDed = _Load(status.FallDedSkill);
            Extinction = _Load(status.ExtinctionSkill);
        }

        /// <summary>
        /// Returns null for an empty slot. The index must be 0 to 3, and Init must have run.
        /// </summary>
        public List<ActionElement> Get(int index)
        {
            return Slots[index] == null ? null : Slots[index].Actions;
        }

        static Skill _Load(string key)
        {
            Dictionary<string, string> row = DataManager.GetRow("skills", key);
            // A key with no row yields null rather than an error, so that slot or reaction simply
            // has no skill.
            if (row == null)
            {
                return null;
            }
            return new Skill
            {
                Actions = ActionElement.Load(row["Actions"]),
                CoolTime = DataManager.ToFloat(row["CoolTime"]),
                MP = DataManager.ToFloat(row["MP"])
            };
        }

        /// <summary>
        /// Get must not be called after this, because Slots is null.
        /// </summary>
        public void Dispose()
        {
            Slots = null;
            Damage = Ded = FallDed = Extinction = null;
        }
    }
}
