using UnityEngine;

namespace Lib
{
    public static class CommonLib
    {
        public const string STORE_URL = "http://studio.example/store/";

        /// <summary>
        /// Opens the game's store page (where the review is written).
        /// </summary>
        public static void ShowStore()
        {
            Application.OpenURL(STORE_URL);
        }
    }
}
