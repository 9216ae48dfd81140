/*
 * Keeps one Equip per slot type, with every type present from construction on, and writes or reads
 * the slots as equipment keys in the order of Types.
 */
using System.Collections.Generic;
using System.IO;
using Data;

namespace Characters
{
    public class ChrEquipStatus
    {
        public enum EquipType
        {
            Weapon,
            Head,
            Body,
            Accessory
        }

        /// <summary>
        /// Enum declaration order, Weapon to Accessory. Write and Read both walk it, so adding or
        /// reordering members changes the saved layout.
        /// </summary>
        public static readonly EquipType[] Types = (EquipType[])System.Enum.GetValues(typeof(EquipType));

        private Dictionary<EquipType, Equip> _Equips;

        public ChrEquipStatus()
        {
            _Equips = new Dictionary<EquipType, Equip>();
            foreach (var type in Types)
            {
                _Equips.Add(type, null);
            }
        }

        // Every type is a key; empty slots hold null.
        public Dictionary<EquipType, Equip> GetAll()
        {
            return _Equips;
        }

        /// <summary>
        /// Replaces whatever the slot held; passing null empties it.
        /// </summary>
        public void Add(Equip equip, EquipType type)
        {
            _Equips[type] = equip;
        }

        public Equip Get(EquipType type)
        {
            return _Equips[type];
        }

        // Each slot as its equipment key ("" when empty).
        public void Write(BinaryWriter writer)
        {
            foreach (var type in Types)
            {
                writer.Write(_Equips[type] == null ? string.Empty : _Equips[type].Key);
            }
        }

        public void Read(BinaryReader reader)
        {
            foreach (var type in Types)
            {
                string key = reader.ReadString();
                // An empty key restores an empty slot; any other key is resolved through
                // DataManager.GetEquip.
                _Equips[type] = key == string.Empty ? null : DataManager.GetEquip(key);
            }
        }
    }
}
