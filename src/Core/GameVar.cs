/*
 * Static battle state shared by characters, AI and UI. Init resets it for a new battle, characters
 * join and leave through AddChr and RemoveChr, and Dispose marks it inactive.
 */
using System.Collections.Generic;
using Data;
using XBehaviour;

namespace Core
{
    /// <summary>
    /// State of the running battle, alive between Init and Dispose.
    /// </summary>
    public static class GameVar
    {
        public static bool IsActive { get; private set; }
        public static Chr Player;
        public static int PlayerCount;
        /// <summary>
        /// LocalCPU scans this list for targets; AddChr keeps each character in it only once.
        /// </summary>
        public static List<Chr> Chrs = new List<Chr>();
        public static EnemyHpBar EnemyHpBar { get; private set; }
        public static Counter GetExpCount { get; private set; }
        public static Counter GetSoulCount { get; private set; }
        public static int ComboCounter;
        public static float LastComboTime;

        public static int EnemyCount
        {
            // Counts every listed character whose GroupID is not 0, whether or not it is alive.
            get
            {
                int count = 0;
                foreach (Chr chr in Chrs)
                {
                    if (chr != null && chr.GroupID != 0)
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        public static void Init(EnemyHpBar hpBar = null)
        {
            Chrs.Clear();
            Player = null;
            PlayerCount = 0;
            EnemyHpBar = hpBar;
            GetExpCount = new Counter();
            GetSoulCount = new Counter();
            ComboCounter = 0;
            // No kill yet, so the first kill never continues a combo.
            LastComboTime = float.NegativeInfinity;
            IsActive = true;
        }

        /// <summary>
        /// Unlike Init, this leaves PlayerCount, the exp and soul counters and the combo values as
        /// they were.
        /// </summary>
        public static void Dispose()
        {
            IsActive = false;
            Chrs.Clear();
            Player = null;
            EnemyHpBar = null;
        }

        public static void AddChr(Chr chr)
        {
            if (!Chrs.Contains(chr))
            {
                Chrs.Add(chr);
            }
        }

        public static void RemoveChr(Chr chr)
        {
            // Removing a character that is not in the list does nothing.
            Chrs.Remove(chr);
        }
    }
}
