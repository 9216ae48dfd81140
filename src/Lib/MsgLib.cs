using System.Collections.Generic;
using Data;

namespace Lib
{
    // Texts of msg.txt (columns Key, Text; "\n" in a cell is a line break).
    public static class MsgLib
    {
        private static Dictionary<string, string> _Texts;

        // The text of key, or the key itself when there is none.
        public static string Get(string key)
        {
            if (_Texts == null)
            {
                _Texts = new Dictionary<string, string>();
                foreach (var row in DataManager.LoadTable("msg"))
                {
                    _Texts[row["Key"]] = row["Text"].Replace("\\n", "\n");
                }
            }
            string text;
            return _Texts.TryGetValue(key, out text) ? text : key;
        }
    }
}
