/*
 * Holds a player's saved state and converts it to and from bytes. The byte constructor reads
 * fields in exactly the order ToBinary writes them: the status length and bytes, the soul and
 * experience counts, the skill map, both stage numbers and three flags. A change on one side must
 * be mirrored on the other, or existing save files will be misread.
 */
using System.Collections.Generic;
using System.IO;
using Characters;

namespace Data
{
    // Everything a save game holds.
    public class PlayerData
    {
        public ChrStatus Status;
        public Counter SoulCount = new Counter();
        public Counter ExpCount = new Counter();
        public Dictionary<string, bool> Skills = new Dictionary<string, bool>();
        public int ArenaStage;
        public int ColosseumStage;
        /// <summary>
        /// A new player starts with both bonus chances on; the third flag starts false.
        /// </summary>
        public bool IsBonusChanceChest = true;
        public bool IsBonusChanceSoul = true;
        public bool IsReviewFlag;

        public PlayerData(ChrStatus status)
        {
            Status = status;
        }

        public PlayerData(byte[] data)
        {
            using (var reader = new BinaryReader(new MemoryStream(data)))
            {
                // The length prefix hands ChrStatus exactly its own block of bytes.
                Status = new ChrStatus(reader.ReadBytes(reader.ReadInt32()));
                // The counters start at zero, so Add sets them to the saved values.
                SoulCount.Add(reader.ReadInt32());
                ExpCount.Add(reader.ReadInt32());
                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    // Arguments are evaluated left to right, so the key is read before its bool. A
                    // duplicated key throws.
                    Skills.Add(reader.ReadString(), reader.ReadBoolean());
                }
                ArenaStage = reader.ReadInt32();
                ColosseumStage = reader.ReadInt32();
                IsBonusChanceChest = reader.ReadBoolean();
                IsBonusChanceSoul = reader.ReadBoolean();
                IsReviewFlag = reader.ReadBoolean();
            }
        }

        public byte[] ToBinary()
        {
            var stream = new MemoryStream();
            // Disposing the writer flushes it; MemoryStream.ToArray still works after the stream
            // is closed.
            using (var writer = new BinaryWriter(stream))
            {
                byte[] status = Status.ToBinary();
                writer.Write(status.Length);
                writer.Write(status);
                writer.Write(SoulCount.Get());
                writer.Write(ExpCount.Get());
                writer.Write(Skills.Count);
                foreach (var pair in Skills)
                {
                    // BinaryWriter writes the string with the length prefix that ReadString
                    // expects.
                    writer.Write(pair.Key);
                    writer.Write(pair.Value);
                }
                writer.Write(ArenaStage);
                writer.Write(ColosseumStage);
                writer.Write(IsBonusChanceChest);
                writer.Write(IsBonusChanceSoul);
                writer.Write(IsReviewFlag);
            }
            return stream.ToArray();
        }

        // Experience needed for the next level.
        public int GetNextExp()
        {
            // Level 3 needs 300.
            return (int)(100 * Status.Lv);
        }
    }
}
