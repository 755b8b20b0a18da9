// Replacement for the Small Basic runtime library, which no registry serves: written from the calls
// in src/_SmallBasicProgram.cs, with only the members that it uses.
using System.Collections.Generic;
using System.Globalization;

namespace Microsoft.SmallBasic.Library
{
    /// <summary>
    /// A value that is a number, a text or an array indexed by text. The default value is the empty
    /// text, which counts as 0 in arithmetic and comparisons.
    /// </summary>
    public struct Primitive
    {
        /// <summary>
        /// Numbers are kept as double in this stub, while Small Basic's own Primitive does its
        /// arithmetic in decimal, so long or fractional results can print differently.
        /// </summary>
        private readonly object value;

        private Primitive(object value)
        {
            this.value = value;
        }

        public static implicit operator Primitive(int value) => new Primitive((double)value);

        public static implicit operator Primitive(double value) => new Primitive(value);

        public static implicit operator Primitive(string value) => new Primitive(value);

        internal static Primitive FromBoolean(bool value) => value ? "True" : "False";

        internal bool IsNumber => value is double || ToString() == "" || double.TryParse(ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out _);

        internal double Number
        {
            get
            {
                if (value is double number)
                {
                    return number;
                }

                double.TryParse(ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out number);
                return number;
            }
        }

        /// <summary>
        /// An array reads as the empty text here, and so also counts as 0 in arithmetic; in Small
        /// Basic an array reads as its encoded list of key=value pairs.
        /// </summary>
        public override string ToString() => value is double number ? number.ToString(CultureInfo.InvariantCulture) : value as string ?? "";

        public override bool Equals(object other) => other is Primitive primitive && ConvertToBoolean(this == primitive);

        public override int GetHashCode() => ToString().GetHashCode();

        public static Primitive operator +(Primitive left, Primitive right) =>
            left.IsNumber && right.IsNumber ? new Primitive(left.Number + right.Number) : new Primitive(left.ToString() + right.ToString());

        public static Primitive operator -(Primitive left, Primitive right) => left.Number - right.Number;

        public static Primitive operator *(Primitive left, Primitive right) => left.Number * right.Number;

        public static Primitive operator /(Primitive left, Primitive right) => left.Number / right.Number;

        public static Primitive operator ==(Primitive left, Primitive right) => FromBoolean(Compare(left, right) == 0);

        public static Primitive operator !=(Primitive left, Primitive right) => FromBoolean(Compare(left, right) != 0);

        public static Primitive operator <(Primitive left, Primitive right) => FromBoolean(Compare(left, right) < 0);

        public static Primitive operator >(Primitive left, Primitive right) => FromBoolean(Compare(left, right) > 0);

        public static Primitive operator <=(Primitive left, Primitive right) => FromBoolean(Compare(left, right) <= 0);

        public static Primitive operator >=(Primitive left, Primitive right) => FromBoolean(Compare(left, right) >= 0);

        private static int Compare(Primitive left, Primitive right) =>
            left.IsNumber && right.IsNumber ? left.Number.CompareTo(right.Number) : string.CompareOrdinal(left.ToString(), right.ToString());

        public static Primitive op_And(Primitive left, Primitive right) => FromBoolean(ConvertToBoolean(left) && ConvertToBoolean(right));

        public static Primitive op_Or(Primitive left, Primitive right) => FromBoolean(ConvertToBoolean(left) || ConvertToBoolean(right));

        public static bool ConvertToBoolean(Primitive primitive) => string.Equals(primitive.ToString(), "True", System.StringComparison.OrdinalIgnoreCase);

        /// <summary>Returns a copy of the array with the value kept at the index.</summary>
        public static Primitive SetArrayValue(Primitive value, Primitive array, Primitive index)
        {
            var items = array.value is Dictionary<string, Primitive> old ? new Dictionary<string, Primitive>(old) : new Dictionary<string, Primitive>();
            items[index.ToString()] = value;
            return new Primitive(items);
        }

        public static Primitive GetArrayValue(Primitive array, Primitive index) =>
            array.value is Dictionary<string, Primitive> items && items.TryGetValue(index.ToString(), out var value) ? value : new Primitive();
    }
}
