/*
 * Converts loosely typed values, such as DataRow cells, into typed ones and back. Every conversion
 * first maps null and DBNull to a fixed default; the Type overload also maps the empty string. It
 * then calls Convert.ChangeType with the invariant culture. The out overloads unbox the result of
 * the Type overload. ToDB is the reverse step: it writes a value into a row, turning null and
 * DateTime.MinValue into DBNull.
 */
using System.Data;
using System.Globalization;

namespace Privozo.DataType
{
    public class KZConvert
    {
        /// <summary>
        /// Never returns null: a missing value becomes an empty UPString, and anything else is
        /// normalised from its ToString text.
        /// </summary>
        public static UPString? ToUPString(object objSource)
        {
            if (Convert.IsDBNull(objSource) || objSource == null) return new UPString();
            return new UPString(objSource.ToString());
        }
        /// <summary>
        /// Null or DBNull gives default(T), so To&lt;int&gt;(DBNull.Value) is 0, while
        /// To&lt;int&gt;("42") parses to 42 and an unparsable string throws from ChangeType.
        /// </summary>
        public static T To<T>(object? objSource) where T : struct
        {
            if (Convert.IsDBNull(objSource) || objSource == null) return new();
            return (T)Convert.ChangeType(objSource, typeof(T), CultureInfo.InvariantCulture);
        }
        public static T? ToNullable<T>(object? objSource) where T : struct
        {
            if (Convert.IsDBNull(objSource) || objSource == null) return null;
            return (T?)Convert.ChangeType(objSource, typeof(T), CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// For empty input, DateTime gets DateTime.MinValue and other value types get a boxed zero
        /// of the target type, such as 0 for int or false for bool. Reference types get null, so an
        /// empty string asked for as string comes back null.
        /// </summary>
        public static object? To(Type typeTo, object? objSource)
        {
            if (Convert.IsDBNull(objSource) || objSource == null || (objSource is string && string.IsNullOrEmpty((string)objSource)))
            {
                if (typeTo == typeof(UPString)) return new UPString();
                if (typeTo == typeof(DateTime)) return DateTime.MinValue;
                if (typeTo.IsValueType) return Convert.ChangeType(0, typeTo);
                return null;
            }
            if (typeTo == typeof(UPString)) return new UPString(objSource.ToString());
            // UPString does not implement IConvertible, so ChangeType cannot take it directly; its
            // text is converted instead.
            if (objSource is UPString) return Convert.ChangeType(objSource.ToString(), typeTo, CultureInfo.InvariantCulture);
            return Convert.ChangeType(objSource, typeTo, CultureInfo.InvariantCulture);
        }
        public static void To(out int dst, object objSource)
        {
#nullable disable
            // 厳格なNull非許容参照型コードに変更するにはNRT対応が必要
            dst = (int)To(typeof(int), objSource);
#nullable restore
        }
        public static void To(out uint dst, object objSource)
        {
#nullable disable
            dst = (uint)To(typeof(uint), objSource);
#nullable restore
        }
        public static void To(out long dst, object objSource)
        {
#nullable disable
            dst = (long)To(typeof(long), objSource);
#nullable restore
        }
        public static void To(out ulong dst, object objSource)
        {
#nullable disable
            dst = (ulong)To(typeof(ulong), objSource);
#nullable restore
        }
        public static void To(out double dst, object objSource)
        {
#nullable disable
            dst = (double)To(typeof(double), objSource);
#nullable restore
        }
        /// <summary>
        /// Receives null, not an empty string, when the source is null, DBNull or empty.
        /// </summary>
        public static void To(out string dst, object objSource)
        {
            dst = (string)To(typeof(string), objSource);
        }
        public static void To(out DateTime dst, object objSource)
        {
            dst = (DateTime)To(typeof(DateTime), objSource);
        }
        public static void To(out UPString dst, object objSource)
        {
            dst = (UPString)To(typeof(UPString), objSource);
        }

        /// <summary>
        /// Mirrors the Type overload of To: DateTime.MinValue, which To returns for a missing date,
        /// is written back as DBNull so the cell stays empty across a read and a write.
        /// </summary>
        public static void ToDB(DataRow row, string szColumnName, object? objSource)
        {
            if (objSource == null)
            {
                row[szColumnName] = DBNull.Value;
                return;
            }
            if (objSource is DateTime && (DateTime)objSource == DateTime.MinValue)
            {
                row[szColumnName] = DBNull.Value;
                return;
            }
            row[szColumnName] = objSource;
        }
    }
}
