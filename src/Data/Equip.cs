/*
 * Turns one row of the equip table into an equipment record and compares two records for display.
 * The Key, Name, Lv, Type and Attr columns are read directly and throw when missing or malformed.
 * The optional columns go through DataManager's cell helpers, so "-" means empty or null.
 */
using System.Collections.Generic;
using Characters;

namespace Data
{
    public class Equip
    {
        public string Key;
        public string Name;
        public uint Lv;
        public ChrEquipStatus.EquipType Type;
        public AttributeValue.AttrType Attr;
        public string IconKey;
        public string GraphicKey;
        public AttributeValue Atk;
        public AttributeValue Def;
        public string StatusEff_Atk;
        public string StatusEff_Def;

        public Equip(Dictionary<string, string> row)
        {
            Key = row["Key"];
            Name = row["Name"];
            Lv = uint.Parse(row["Lv"]);
            Type = (ChrEquipStatus.EquipType)System.Enum.Parse(typeof(ChrEquipStatus.EquipType), row["Type"]);
            Attr = (AttributeValue.AttrType)System.Enum.Parse(typeof(AttributeValue.AttrType), row["Attr"]);
            IconKey = DataManager.Cell(row, "IconKey");
            GraphicKey = DataManager.CellOrNull(row, "GraphicKey");
            Atk = AttributeValue.Parse(DataManager.Cell(row, "Atk"), 0);
            // Fills unnamed attributes with 1 for Def and 0 for Atk, as GetChrStatus does.
            Def = AttributeValue.Parse(DataManager.Cell(row, "Def"), 1);
            StatusEff_Atk = DataManager.CellOrNull(row, "StatusEff_Atk");
            StatusEff_Def = DataManager.CellOrNull(row, "StatusEff_Def");
        }

        // Keys AtkPhy..AtkDark, DefPhy..DefDark, each [new - old, new].
        public static Dictionary<string, float[]> Diff(Equip oldEquip, Equip newEquip)
        {
            var diff = new Dictionary<string, float[]>();
            foreach (var type in AttributeValue.Types)
            {
                // Old Atk Fire=5 and new Fire=8 give "AtkFire" = [3, 8]. Keys are built from the
                // enum names in Types order, from AtkPhy to DefDark.
                diff.Add("Atk" + type, new float[] { newEquip.Atk.Get(type) - oldEquip.Atk.Get(type), newEquip.Atk.Get(type) });
            }
            foreach (var type in AttributeValue.Types)
            {
                diff.Add("Def" + type, new float[] { newEquip.Def.Get(type) - oldEquip.Def.Get(type), newEquip.Def.Get(type) });
            }
            return diff;
        }
    }
}
