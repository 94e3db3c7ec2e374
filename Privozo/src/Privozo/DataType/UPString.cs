/*
 * Holds a string normalised on entry: tabs, spaces, line feeds and ideographic spaces are removed,
 * and every other character is upper-cased. Values that differ only in those respects therefore
 * compare, hash and sort as equal. Construction from a string, concatenation and XML reading all
 * pass through ConvToUPString. The copy constructor and the empty constructor take a value that is
 * already normalised.
 */
namespace Privozo.DataType
{
    public sealed class UPString : IComparable<UPString>, System.Xml.Serialization.IXmlSerializable
    {
        public static readonly UPString Empty = new();
        #region	Main Method

        /// <summary>
        /// Holds normalised text and is never null, which Equals, GetHashCode and CompareTo rely
        /// on.
        /// </summary>
        private string value;
        public UPString()
        {
            value = "";
        }
        public UPString(string s)
        {
            if (s == null) throw new ArgumentException();
            value = ConvToUPString(s);
        }
        public UPString(UPString other)
        {
            if (other == null) throw new ArgumentException();
            value = other.value;
        }
        public int Length => value.Length;
        public bool IsEmpty()
        {
            return Length == 0;
        }
        #endregion
        #region Cast Operators
        public static implicit operator string(UPString v) => v.value;
        #endregion
        #region	Override Method
        public override string ToString() => value;
        public override bool Equals(object? obj)
        {
            if (obj == null) return false;
            return obj is not UPString a ? false : value == a.value;
        }
        public static bool operator ==(UPString? a, UPString? b)
        {
            if (a is null && b is null) return true;
            if (a is null || b is null) return false;
            return a.value == b.value;
        }
        public static bool operator !=(UPString? a, UPString? b)
        {
            return !(a == b);
        }
        public override int GetHashCode() => value.GetHashCode();
        /// <summary>
        /// The joined text is normalised again, so the result keeps the same form as its parts.
        /// </summary>
        public static UPString operator +(UPString a, UPString b)
        {
            return new(a.value + b.value);
        }
        #endregion
        #region Private Method
        /// <summary>
        /// Example: " ab\tc\n" becomes "ABC". Carriage returns are kept, and ToUpper follows the
        /// current culture.
        /// </summary>
        private static string ConvToUPString(string s)
        {
            if (s == null) throw new System.ArgumentException();
            System.Text.StringBuilder sb = new();
            foreach (char c in s)
            {
                switch (c)
                {
                    case '\t':	continue;		// タブ
                    case ' ':	continue;		// 半角スペース
                    case '\n':	continue;		// 改行コード
                    case '　':	continue;		// 全角スペース
                }
                sb.Append(char.ToUpper(c));
            }
            return sb.ToString();
        }
        #endregion
        /// <summary>
        /// Uses string.CompareTo, which is culture-sensitive, on the normalised texts.
        /// </summary>
        public int CompareTo(UPString? other)
        {
            return ToString().CompareTo(other.ToString());
        }
        // DataSet.WriteXml / ReadXml (StorageIOXml) store a UPString column through these three.
        System.Xml.Schema.XmlSchema? System.Xml.Serialization.IXmlSerializable.GetSchema() => null;
        /// <summary>
        /// Text read back is normalised again, just as the string constructor does.
        /// </summary>
        void System.Xml.Serialization.IXmlSerializable.ReadXml(System.Xml.XmlReader reader) => value = ConvToUPString(reader.ReadElementContentAsString());
        void System.Xml.Serialization.IXmlSerializable.WriteXml(System.Xml.XmlWriter writer) => writer.WriteString(value);
    }
}
