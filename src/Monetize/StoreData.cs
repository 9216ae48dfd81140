using System.Collections.Generic;
using Data;

namespace Monetize
{
    public static class StoreData
    {
        private static List<string> _Souls;

        /// <summary>
        /// Soul product ids "soul_amount" in the order of the table "store".
        /// </summary>
        public static List<string> Souls
        {
            get
            {
                if (_Souls == null)
                {
                    _Souls = new List<string>();
                    foreach (var row in DataManager.LoadTable("store"))
                    {
                        _Souls.Add(row["Key"]);
                    }
                }
                return _Souls;
            }
        }
    }
}
