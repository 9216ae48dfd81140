/*
 * Gives static access to game data. LoadTable reads tab-separated text assets from Resources once
 * and keeps the rows, and the typed getters turn those rows into character statuses, equipment,
 * skill trees and maps. The class also owns the current player, the battle mode and two pending
 * loot picks; all of this is static state shared by every caller. Player is created lazily,
 * NewGame and LoadGame replace it and clear the cached skill tree and loot, and SaveGame writes it
 * to persistent storage and clears the loot so the next request rolls again. Stage numbers live on
 * the player, so they are saved with it.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Characters;
using UnityEngine;

namespace Data
{
    public static class DataManager
    {
        public enum BattleMode
        {
            Arena,
            Colosseum
        }

        private const string SAVE_FILE = "save.dat";

        /// <summary>
        /// Parsed tables by name. Lists and row dictionaries are handed out by reference, so every
        /// caller shares the same objects.
        /// </summary>
        private static Dictionary<string, List<Dictionary<string, string>>> _Tables = new Dictionary<string, List<Dictionary<string, string>>>();
        /// <summary>
        /// Built from the whole equip table on the first GetEquip call. Each Equip is one shared
        /// object for every character that uses its key.
        /// </summary>
        private static Dictionary<string, Equip> _Equips;
        private static List<List<SkillData>> _SkillTree;
        private static PlayerData _Player;
        private static BattleMode _BattleMode;
        // Loot picked once and kept until the next save (the chest or result that shows it is over).
        private static Equip _ChestEquip;
        private static Equip _ResultEquip;

        /// <summary>
        /// Holds a default MapInfo until SetCurrentStage replaces it.
        /// </summary>
        public static MapInfo CurrentMapInfo = new MapInfo();

        // A fresh player until NewGame or LoadGame.
        public static PlayerData Player
        {
            get
            {
                // Reading Player before a game starts loads the chr table and builds a level-1
                // player that is not saved.
                if (_Player == null)
                {
                    _Player = _CreatePlayer();
                }
                return _Player;
            }
        }

        #region Tables

        // Rows of Resources/data/<name>.txt: tab-separated, the first line gives the column names,
        // blank lines and lines starting with '#' are skipped.
        public static List<Dictionary<string, string>> LoadTable(string name)
        {
            List<Dictionary<string, string>> rows;
            // A table is parsed only once; every later call returns the cached list.
            if (_Tables.TryGetValue(name, out rows))
            {
                return rows;
            }
            rows = new List<Dictionary<string, string>>();
            var asset = Resources.Load<TextAsset>("data/" + name);
            // Resources.Load gives null for a missing asset, and that becomes an exception that
            // names the path.
            if (asset == null)
            {
                throw new FileNotFoundException("data/" + name);
            }
            string[] columns = null;
            foreach (string rawLine in asset.text.Split('\n'))
            {
                // Split('\n') leaves the '\r' of Windows line endings, so it is stripped before
                // the checks below.
                string line = rawLine.TrimEnd('\r');
                // '#' marks a comment only as the very first character, so an indented '#' line is
                // read as data.
                if (line.Trim() == string.Empty || line.StartsWith("#"))
                {
                    continue;
                }
                string[] cells = line.Split('\t');
                // The first line that is not skipped is the header; a table that has only a header
                // yields no rows.
                if (columns == null)
                {
                    columns = cells;
                    continue;
                }
                var row = new Dictionary<string, string>();
                for (int i = 0; i < columns.Length; i++)
                {
                    // Short lines get "" for the missing cells, and cells past the last column are
                    // dropped. With header Key, Name, Lv, the line "a\tB" gives Lv "". When two
                    // columns share a name, the later one's cell wins.
                    row[columns[i].Trim()] = i < cells.Length ? cells[i].Trim() : string.Empty;
                }
                rows.Add(row);
            }
            _Tables.Add(name, rows);
            return rows;
        }

        // The first row whose Key is key, or null.
        public static Dictionary<string, string> GetRow(string table, string key)
        {
            // Scans the table linearly on every call, so a duplicated Key returns the earlier row.
            // A table with no Key column throws.
            foreach (var row in LoadTable(table))
            {
                if (row["Key"] == key)
                {
                    return row;
                }
            }
            return null;
        }

        // A cell as text; a missing column or "-" gives "".
        internal static string Cell(Dictionary<string, string> row, string column)
        {
            string value;
            if (!row.TryGetValue(column, out value) || value == "-")
            {
                return string.Empty;
            }
            return value;
        }

        internal static string CellOrNull(Dictionary<string, string> row, string column)
        {
            string value = Cell(row, column);
            // Optional cells such as GraphicKey come back as null instead of "".
            return value == string.Empty ? null : value;
        }

        internal static float ToFloat(string text)
        {
            // Only the exact empty string becomes 0. Any other text must parse in the invariant
            // culture or it throws, which includes "-" when it is not passed through Cell first.
            return text == string.Empty ? 0f : float.Parse(text, CultureInfo.InvariantCulture);
        }

        // "x,y,z"; "" is zero.
        internal static Vector3 ToVector3(string text)
        {
            if (text == string.Empty)
            {
                return Vector3.zero;
            }
            // "0,1.5,0" gives (0, 1.5, 0). Fewer than three parts throws, and any parts after the
            // third are ignored.
            string[] xyz = text.Split(',');
            return new Vector3(ToFloat(xyz[0]), ToFloat(xyz[1]), ToFloat(xyz[2]));
        }

        private static Dictionary<string, string> _GetRowOrThrow(string table, string key)
        {
            var row = GetRow(table, key);
            if (row == null)
            {
                // A bad key fails here with the table and key named, instead of as a null
                // reference later.
                throw new KeyNotFoundException(table + ": no row " + key);
            }
            return row;
        }

        #endregion

        #region Characters

        // A new status from chr.txt; ai is "" for the player, "e1" for an enemy, "s1" for a summon.
        public static ChrStatus GetChrStatus(string id, string ai, uint lv = 1)
        {
            var row = _GetRowOrThrow("chr", id);
            // Name and ModelKey are read without Cell, so those columns must exist. A missing or
            // "-" number becomes 0, a missing Atk is 0 for every attribute, and a missing Def is 1
            // for every attribute.
            var status = new ChrStatus
            {
                Name = row["Name"],
                ModelKey = row["ModelKey"],
                GraphicKey = Cell(row, "GraphicKey"),
                AI = ai,
                Lv = lv,
                HP = ToFloat(Cell(row, "HP")),
                MP = ToFloat(Cell(row, "MP")),
                Speed = ToFloat(Cell(row, "Speed")),
                Scale = ToFloat(Cell(row, "Scale")),
                OffsetY = ToFloat(Cell(row, "OffsetY")),
                SoulRate = ToFloat(Cell(row, "SoulRate")),
                Atk = AttributeValue.Parse(Cell(row, "Atk"), 0),
                Def = AttributeValue.Parse(Cell(row, "Def"), 1),
                IsDamageNoWait = Cell(row, "IsDamageNoWait") == "true",
                Skill1 = Cell(row, "Skill1"),
                Skill2 = Cell(row, "Skill2"),
                Skill3 = Cell(row, "Skill3"),
                AtkSkill = Cell(row, "AtkSkill"),
                DamageSkill = Cell(row, "DamageSkill"),
                DedSkill = Cell(row, "DedSkill"),
                FallDedSkill = Cell(row, "FallDedSkill"),
                ExtinctionSkill = Cell(row, "ExtinctionSkill")
            };
            // Equips is a space-separated list of keys, and each one is added under its own type.
            // An unknown key makes GetEquip return null, and reading its Type then throws.
            foreach (string key in Cell(row, "Equips").Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                Equip equip = GetEquip(key);
                status.Equip.Add(equip, equip.Type);
            }
            return status;
        }

        public static Bullets.BulletInfo GetBulletInfo(string key)
        {
            // Builds a new BulletInfo from the row on every call; an unknown key throws
            // KeyNotFoundException.
            return new Bullets.BulletInfo(_GetRowOrThrow("bullets", key));
        }

        public static StatusAddEffInfo GetStatusAddEffInfo(string id)
        {
            return new StatusAddEffInfo(_GetRowOrThrow("status_effects", id));
        }

        public static List<ChrGraphic.ChrGraphicElement> GetChrGraphic(string chrGraphicKey, string equipGraphicKey)
        {
            return ChrGraphic.Get(chrGraphicKey, equipGraphicKey);
        }

        #endregion

        #region Equipment

        // The shared equipment of equip.txt, or null.
        public static Equip GetEquip(string id)
        {
            // The whole table becomes Equip objects at once. A malformed row therefore fails the
            // first lookup of any key, and a duplicated Key throws on Add.
            if (_Equips == null)
            {
                _Equips = new Dictionary<string, Equip>();
                foreach (var row in LoadTable("equip"))
                {
                    _Equips.Add(row["Key"], new Equip(row));
                }
            }
            Equip equip;
            // TryGetValue leaves equip null when the key is absent.
            _Equips.TryGetValue(id, out equip);
            return equip;
        }

        // A random equipment of the type in the level range and of the attribute; failing that, of
        // the level range, then any of the type. Never "empty".
        public static Equip GetRandomEquip(ChrEquipStatus.EquipType type, uint minLv, uint maxLv, AttributeValue.AttrType attr)
        {
            // Called only so that _Equips is built; the result is discarded.
            GetEquip("empty");
            var inRange = new List<Equip>();
            var ofAttr = new List<Equip>();
            var ofType = new List<Equip>();
            foreach (var equip in _Equips.Values)
            {
                if (equip.Type != type || equip.Key == "empty")
                {
                    continue;
                }
                ofType.Add(equip);
                // Both ends of the range are inclusive: minLv 0 and maxLv 3 accept levels 0 to 3.
                if (equip.Lv < minLv || equip.Lv > maxLv)
                {
                    continue;
                }
                inRange.Add(equip);
                // The attribute is checked only among equipment in the level range.
                if (equip.Attr == attr)
                {
                    ofAttr.Add(equip);
                }
            }
            // Falls back from in range with the attribute, to in range, to any level of the type.
            // If no Fire item of the type lies in levels 0 to 3 but an Ice one at level 2 does,
            // the Ice one is picked. If nothing is in range at all, any item of the type can come
            // out.
            var list = ofAttr.Count > 0 ? ofAttr : inRange.Count > 0 ? inRange : ofType;
            if (list.Count == 0)
            {
                throw new KeyNotFoundException("equip: none of type " + type);
            }
            // The integer Random.Range excludes its upper bound, so every index from 0 to Count-1
            // can be chosen.
            return list[UnityEngine.Random.Range(0, list.Count)];
        }

        // The chest's find: of the current stage's attribute, up to the player's level plus the stage.
        public static Equip GetHomeChestEquip()
        {
            if (_ChestEquip == null)
            {
                // A level 5 player on arena stage 2 gets a maxLv of 7. The pick stays the same
                // until SaveGame or a new or loaded game clears it.
                _ChestEquip = _GetRandomLoot((uint)(Player.Status.Lv + GetCurrentStage()));
            }
            return _ChestEquip;
        }

        // The battle's loot: of the current stage's attribute, up to the player's level.
        public static Equip GetResultEquip()
        {
            if (_ResultEquip == null)
            {
                // Repeated calls return the same item until it is cleared, so showing the result
                // again shows the same loot.
                _ResultEquip = _GetRandomLoot(Player.Status.Lv);
            }
            return _ResultEquip;
        }

        private static Equip _GetRandomLoot(uint maxLv)
        {
            // The type is drawn uniformly before the item, so every type is equally likely however
            // many items it has.
            var type = ChrEquipStatus.Types[UnityEngine.Random.Range(0, ChrEquipStatus.Types.Length)];
            return GetRandomEquip(type, 0, maxLv, GetCurrentStageAttrType());
        }

        #endregion

        #region Skill tree

        // The rows of the skill tree, each a linked list; the same objects until a game is started
        // or loaded.
        public static List<List<SkillData>> GetSkillTreeData()
        {
            if (_SkillTree != null)
            {
                return _SkillTree;
            }
            _SkillTree = new List<List<SkillData>>();
            foreach (var row in LoadTable("skill_tree"))
            {
                // Col and Point are parsed raw, so an empty or "-" cell throws. Progress goes
                // through ToFloat, so "" becomes 0.
                var data = new SkillData
                {
                    Key = row["Key"],
                    Col = int.Parse(row["Col"]),
                    Point = int.Parse(row["Point"]),
                    Progress = ToFloat(row["Progress"])
                };
                // Adds empty lists for any columns that are skipped: a table using only Col 0 and
                // 2 leaves an empty list at index 1. A negative Col throws at the index.
                while (_SkillTree.Count <= data.Col)
                {
                    _SkillTree.Add(new List<SkillData>());
                }
                var line = _SkillTree[data.Col];
                // Rows keep file order within a column. The first row of each column starts
                // unlockable, and each later row is linked as the NextSkillData of the one before.
                if (line.Count == 0)
                {
                    data.IsCanUnlock = true;
                }
                else
                {
                    line[line.Count - 1].NextSkillData = data;
                }
                line.Add(data);
            }
            return _SkillTree;
        }

        #endregion

        #region Stages

        public static void SetBattleMode(BattleMode mode)
        {
            _BattleMode = mode;
        }

        public static BattleMode GetBattleMode()
        {
            return _BattleMode;
        }

        public static int GetCurrentStage()
        {
            // Always the arena stage, whatever the battle mode.
            return Player.ArenaStage;
        }

        public static int GetColosseumStage()
        {
            return Player.ColosseumStage;
        }

        // Sets CurrentMapInfo to a fresh copy of the map of the current mode's stage: arena stage i
        // uses the arena maps in order, wrapping around.
        public static void SetCurrentStage()
        {
            if (_BattleMode == BattleMode.Arena)
            {
                CurrentMapInfo = _GetMap(BattleMode.Arena, Player.ArenaStage);
            }
            else
            {
                CurrentMapInfo = _GetMap(BattleMode.Colosseum, Player.ColosseumStage);
            }
        }

        public static void SetNextStage()
        {
            if (_BattleMode == BattleMode.Arena)
            {
                Player.ArenaStage++;
            }
            else
            {
                Player.ColosseumStage++;
            }
        }

        // The attribute of the current arena stage's map.
        public static AttributeValue.AttrType GetCurrentStageAttrType()
        {
            // Uses the arena map even in colosseum mode, so loot attributes follow arena progress.
            return _GetMap(BattleMode.Arena, Player.ArenaStage).Attr;
        }

        private static MapInfo _GetMap(BattleMode mode, int stage)
        {
            var rows = new List<Dictionary<string, string>>();
            foreach (var row in LoadTable("map"))
            {
                // Mode must equal the enum name exactly, "Arena" or "Colosseum", and rows keep
                // file order.
                if (row["Mode"] == mode.ToString())
                {
                    rows.Add(row);
                }
            }
            // With three arena maps, stage 4 uses the second (4 % 3 = 1). With no rows for the
            // mode, the modulo divides by zero and throws.
            var map = rows[stage % rows.Count];
            var info = new MapInfo
            {
                SceneName = map["SceneName"],
                Attr = (AttributeValue.AttrType)System.Enum.Parse(typeof(AttributeValue.AttrType), map["Attr"])
            };
            // "a,b|c" gives two waves, {a,b} and {c}. Only a whole wave is trimmed, so spaces
            // after the commas stay in the entries.
            foreach (string wave in map["Waves"].Split('|'))
            {
                info.WaveList.Add(wave.Trim().Split(','));
            }
            return info;
        }

        #endregion

        #region Save game

        private static string _SavePath()
        {
            return Path.Combine(Application.persistentDataPath, SAVE_FILE);
        }

        public static bool IsSavePath()
        {
            return File.Exists(_SavePath());
        }

        // A new player (the "player" row of chr.txt) at stage 0 with both bonus chances, saved.
        public static void NewGame()
        {
            _Player = _CreatePlayer();
            // Clears the cached skill tree, the loot and the mode before the first save.
            _ResetGame();
            SaveGame();
        }

        // Loads the save (the title calls it only when one exists).
        public static void LoadGame()
        {
            // Throws when the file is missing. The bytes must be in the layout that
            // PlayerData.ToBinary writes.
            _Player = new PlayerData(File.ReadAllBytes(_SavePath()));
            _ResetGame();
        }

        public static void SaveGame()
        {
            // Creates the folder if it is absent and does nothing if it exists.
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllBytes(_SavePath(), Player.ToBinary());
            // Clearing here ends the current chest and result picks, so the next request rolls new
            // ones.
            _ChestEquip = null;
            _ResultEquip = null;
        }

        private static PlayerData _CreatePlayer()
        {
            return new PlayerData(GetChrStatus("player", string.Empty, 1));
        }

        private static void _ResetGame()
        {
            // Dropped so that the next GetSkillTreeData builds nodes with fresh link and unlock
            // state.
            _SkillTree = null;
            _ChestEquip = null;
            _ResultEquip = null;
            // Every new or loaded game starts in arena mode, because the mode is not saved.
            _BattleMode = BattleMode.Arena;
        }

        #endregion

        #region Flags

        /// <summary>
        /// These wrappers change only the in-memory player; the changes are kept only once SaveGame
        /// runs.
        /// </summary>
        public static bool IsBonusChanceChest()
        {
            return Player.IsBonusChanceChest;
        }

        public static void SetBonusChanceChestOff()
        {
            Player.IsBonusChanceChest = false;
        }

        public static bool IsBonusChanceSoul()
        {
            return Player.IsBonusChanceSoul;
        }

        public static void SetBonusChanceSoulOff()
        {
            Player.IsBonusChanceSoul = false;
        }

        public static bool IsReviewFlag()
        {
            return Player.IsReviewFlag;
        }

        public static void SetReviewFlag()
        {
            Player.IsReviewFlag = true;
        }

        #endregion
    }
}
