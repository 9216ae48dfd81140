using UnityEngine;

namespace Core
{
    /// <summary>
    /// The soul bonus (souls doubled). Nothing starts one yet, so it stays inactive.
    /// </summary>
    public static class SoulBonusManager
    {
        public static bool IsActive { get; private set; }

        public static int Bonus
        {
            get { return IsActive ? 2 : 1; }
        }

        /// <summary>
        /// The bonus mark is shown only while the bonus is active.
        /// </summary>
        public static void SetUI(GameObject ui)
        {
            if (ui != null)
            {
                ui.SetActive(IsActive);
            }
        }
    }
}
