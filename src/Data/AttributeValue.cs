/*
 * Holds one float per damage attribute and combines them. Parse builds a value from a table cell,
 * the operators build a new object one attribute at a time, and GetDamagePoint folds an attack and
 * a defence into a single number. Get and Set map an AttrType to its field. Types is read once
 * from the enum and fixes the order in which every loop visits the attributes, so ToString and the
 * operators always walk from Phy to Dark.
 */
using System.Globalization;

namespace Data
{
    public class AttributeValue
    {
        public enum AttrType
        {
            Phy,
            Fire,
            Ice,
            Thunder,
            Poison,
            Holy,
            Dark
        }

        public float Phy;
        public float Fire;
        public float Ice;
        public float Thunder;
        public float Poison;
        public float Holy;
        public float Dark;

        public AttributeValue(float fill = 0)
        {
            Phy = Fire = Ice = Thunder = Poison = Holy = Dark = fill;
        }

        public float Get(AttrType type)
        {
            switch (type)
            {
                case AttrType.Phy: return Phy;
                case AttrType.Fire: return Fire;
                case AttrType.Ice: return Ice;
                case AttrType.Thunder: return Thunder;
                case AttrType.Poison: return Poison;
                case AttrType.Holy: return Holy;
                // Any value outside the named cases reads Dark instead of failing, such as an
                // integer cast to AttrType that is not a member.
                default: return Dark;
            }
        }

        public void Set(AttrType type, float value)
        {
            switch (type)
            {
                case AttrType.Phy: Phy = value; break;
                case AttrType.Fire: Fire = value; break;
                case AttrType.Ice: Ice = value; break;
                case AttrType.Thunder: Thunder = value; break;
                case AttrType.Poison: Poison = value; break;
                case AttrType.Holy: Holy = value; break;
                // An unnamed AttrType writes Dark, which matches Get.
                default: Dark = value; break;
            }
        }

        /// <summary>
        /// Enum.GetValues sorts by underlying value, so every loop below runs Phy, Fire, Ice,
        /// Thunder, Poison, Holy, Dark.
        /// </summary>
        public static readonly AttrType[] Types = (AttrType[])System.Enum.GetValues(typeof(AttrType));

        // "Phy=10 Fire=5"; attributes not named get fill, so "" or "-" is all fill.
        public static AttributeValue Parse(string text, float fill)
        {
            var value = new AttributeValue(fill);
            if (string.IsNullOrEmpty(text))
            {
                return value;
            }
            // Spaces and commas both separate pairs and empty pieces are dropped. "Phy=10, Fire=5"
            // sets Phy to 10 and Fire to 5 and leaves the other five at fill. A piece without
            // exactly one '=' is skipped, so "-" alone changes nothing; an unknown name or an
            // unparsable number throws.
            foreach (string part in text.Split(new char[] { ' ', ',' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                string[] pair = part.Split('=');
                if (pair.Length == 2)
                {
                    // Names must match the enum's case as written, and numbers use the invariant
                    // culture, so the decimal mark is always '.'.
                    value.Set((AttrType)System.Enum.Parse(typeof(AttrType), pair[0].Trim()), float.Parse(pair[1], CultureInfo.InvariantCulture));
                }
            }
            return value;
        }

        // Def is a damage multiplier, so the damage is the sum of atk × def over the attributes.
        public static float GetDamagePoint(AttributeValue atk, AttributeValue def)
        {
            // With atk Phy=10 Fire=5 and a def of 1 everywhere, the damage is 15; with def
            // Fire=0.5 it is 10*1 + 5*0.5 = 12.5.
            float damage = 0;
            foreach (AttrType type in Types)
            {
                damage += atk.Get(type) * def.Get(type);
            }
            return damage;
        }

        public static AttributeValue operator +(AttributeValue a, AttributeValue b)
        {
            // Neither operand is changed; the sum is a new object.
            var value = new AttributeValue();
            foreach (AttrType type in Types)
            {
                value.Set(type, a.Get(type) + b.Get(type));
            }
            return value;
        }

        public static AttributeValue operator *(AttributeValue a, AttributeValue b)
        {
            var value = new AttributeValue();
            foreach (AttrType type in Types)
            {
                value.Set(type, a.Get(type) * b.Get(type));
            }
            return value;
        }

        /// <summary>
        /// Scales every attribute by b: Phy=10 times 1.5 gives Phy=15.
        /// </summary>
        public static AttributeValue operator *(AttributeValue a, float b)
        {
            var value = new AttributeValue();
            foreach (AttrType type in Types)
            {
                value.Set(type, a.Get(type) * b);
            }
            return value;
        }

        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            foreach (AttrType type in Types)
            {
                // Writes all seven pairs, zeros included, separated by spaces. That is the form
                // Parse reads back.
                sb.Append(type).Append('=').Append(Get(type).ToString(CultureInfo.InvariantCulture)).Append(' ');
            }
            return sb.ToString().TrimEnd();
        }
    }
}
