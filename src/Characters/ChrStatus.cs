/*
 * Carries a character's stats, skill keys and equipment, and converts them to and from a byte
 * array. ToBinary and the byte[] constructor must keep the same field order: four strings, Lv as a
 * uint, six floats, the Atk and Def attribute values, a bool, eight skill keys and finally the
 * equipment slots. A field added to one must go in at the same place in the other, or every later
 * field is read from the wrong bytes.
 */
using System.IO;
using Data;

namespace Characters
{
    public class ChrStatus
    {
        public string Name = string.Empty;
        public string ModelKey = string.Empty;
        public string GraphicKey = string.Empty;
        // "" for the player, "e1" enemy, "s1" summon.
        public string AI = string.Empty;
        public uint Lv = 1;
        public float HP;
        public float MP;
        public float Speed;
        public float Scale = 1;
        public float OffsetY;
        public float SoulRate;
        /// <summary>
        /// Loading writes into these existing instances, so the saved values overwrite these
        /// defaults.
        /// </summary>
        public AttributeValue Atk = new AttributeValue(0);
        public AttributeValue Def = new AttributeValue(1);
        public bool IsDamageNoWait;
        // Equipped skills, "" = empty.
        public string Skill1 = string.Empty;
        public string Skill2 = string.Empty;
        public string Skill3 = string.Empty;
        public string AtkSkill = string.Empty;
        public string DamageSkill = string.Empty;
        public string DedSkill = string.Empty;
        public string FallDedSkill = string.Empty;
        public string ExtinctionSkill = string.Empty;
        public ChrEquipStatus Equip = new ChrEquipStatus();

        public ChrStatus()
        {
        }

        /// <summary>
        /// Data shorter than this layout makes BinaryReader throw EndOfStreamException.
        /// </summary>
        public ChrStatus(byte[] data)
        {
            using (var reader = new BinaryReader(new MemoryStream(data)))
            {
                Name = reader.ReadString();
                ModelKey = reader.ReadString();
                GraphicKey = reader.ReadString();
                AI = reader.ReadString();
                Lv = reader.ReadUInt32();
                HP = reader.ReadSingle();
                MP = reader.ReadSingle();
                Speed = reader.ReadSingle();
                Scale = reader.ReadSingle();
                OffsetY = reader.ReadSingle();
                SoulRate = reader.ReadSingle();
                _Read(reader, Atk);
                _Read(reader, Def);
                IsDamageNoWait = reader.ReadBoolean();
                Skill1 = reader.ReadString();
                Skill2 = reader.ReadString();
                Skill3 = reader.ReadString();
                AtkSkill = reader.ReadString();
                DamageSkill = reader.ReadString();
                DedSkill = reader.ReadString();
                FallDedSkill = reader.ReadString();
                ExtinctionSkill = reader.ReadString();
                Equip.Read(reader);
            }
        }

        public byte[] ToBinary()
        {
            var stream = new MemoryStream();
            // Disposing the writer closes the stream; MemoryStream.ToArray still returns the bytes
            // after closing.
            using (var writer = new BinaryWriter(stream))
            {
                // Null strings are saved as empty, so they load back as "" rather than null.
                writer.Write(Name ?? string.Empty);
                writer.Write(ModelKey ?? string.Empty);
                writer.Write(GraphicKey ?? string.Empty);
                writer.Write(AI ?? string.Empty);
                writer.Write(Lv);
                writer.Write(HP);
                writer.Write(MP);
                writer.Write(Speed);
                writer.Write(Scale);
                writer.Write(OffsetY);
                writer.Write(SoulRate);
                _Write(writer, Atk);
                _Write(writer, Def);
                writer.Write(IsDamageNoWait);
                writer.Write(Skill1 ?? string.Empty);
                writer.Write(Skill2 ?? string.Empty);
                writer.Write(Skill3 ?? string.Empty);
                writer.Write(AtkSkill ?? string.Empty);
                writer.Write(DamageSkill ?? string.Empty);
                writer.Write(DedSkill ?? string.Empty);
                writer.Write(FallDedSkill ?? string.Empty);
                writer.Write(ExtinctionSkill ?? string.Empty);
                Equip.Write(writer);
            }
            return stream.ToArray();
        }

        /// <summary>
        /// Writes one float per attribute type, in AttributeValue.Types order, so the number of
        /// types fixes the size of this block.
        /// </summary>
        private static void _Write(BinaryWriter writer, AttributeValue value)
        {
            foreach (var type in AttributeValue.Types)
            {
                writer.Write(value.Get(type));
            }
        }

        private static void _Read(BinaryReader reader, AttributeValue value)
        {
            foreach (var type in AttributeValue.Types)
            {
                value.Set(type, reader.ReadSingle());
            }
        }

        /// <summary>
        /// Only the equipment link is dropped; ToBinary cannot run afterwards, because Equip is
        /// null.
        /// </summary>
        public void Dispose()
        {
            Equip = null;
        }
    }
}
