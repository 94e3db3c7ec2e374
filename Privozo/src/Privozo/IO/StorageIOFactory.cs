/*
 * Chooses a StorageIO implementation for a path. Extensions added through Register are checked
 * first, under a shared lock, so a registered handler overrides the built-in rules. Otherwise an
 * existing directory gets StorageIOCsv, a .xml path gets StorageIOXml, and anything else gets
 * StorageIOKzd; if that check throws, the result is also StorageIOKzd. Registrations live in a
 * process-wide static dictionary whose keys ignore case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Privozo.IO
{
    /// <summary>KZD 形式の入出力に関する例外です。</summary>
    public class StorageIOException : Exception
    {
        public StorageIOException(string message) : base(message) { }
        public StorageIOException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>KZD 形式に関する StorageIOFactory です。</summary>
    public class StorageIOFactory
    {
        /// <summary>
        /// Guards s_extensionHandlers; Dictionary does not support concurrent writers, so every
        /// read and write of it below takes this lock.
        /// </summary>
        private static readonly object s_lock = new object();
        /// <summary>
        /// OrdinalIgnoreCase makes ".SQLite" and ".sqlite" the same key, so registering either one
        /// replaces the other.
        /// </summary>
        private static readonly Dictionary<string, Func<StorageIO>> s_extensionHandlers =
            new Dictionary<string, Func<StorageIO>>(StringComparer.OrdinalIgnoreCase);

        public static StorageIO GetStorageIO(string szPathName)
        {
            // The one-argument overload always passes the current culture's ANSI encoding, or
            // UTF-8 when that encoding cannot be resolved.
            var encoding = AbstractStorageIO.GetAnsiEncoding();
            return GetStorageIO(szPathName, encoding);
        }

        public static StorageIO GetStorageIO(string szPathName, Encoding encoding)
        {
            // A registered factory is used before any file-system check, and it takes no encoding,
            // so the encoding argument is ignored on this path.
            var registered = TryGetRegisteredFactory(szPathName);
            if (registered != null)
            {
                return registered();
            }

            try
            {
                // An invalid or null path makes this throw; the catch below maps that to
                // StorageIOKzd.
                var dir = new DirectoryInfo(szPathName);
                if (dir.Exists)
                {
                    return new StorageIOCsv(encoding);
                }
                else
                {
                    // The directory test comes first, so a folder named "plan.xml" still gets
                    // StorageIOCsv; for files, "Plan.XML" gives StorageIOXml, while "plan.kzd" or
                    // "plan" gives StorageIOKzd.
                    if (Path.GetExtension(szPathName).ToLower() == ".xml")
                    {
                        return new StorageIOXml(encoding);
                    }
                    return new StorageIOKzd(encoding);
                }
            }
            catch
            {
                return new StorageIOKzd(encoding);
            }
        }

        /// <summary>
        /// プラットフォーム既定の文字エンコーディングを取得する。
        /// </summary>
        public static Encoding GetDefaultEncoding()
        {
            return AbstractStorageIO.GetDefaultEncoding();
        }

        /// <summary>
        /// 指定された拡張子 (例: ".sqlite", ".kzdz") に対応する <see cref="StorageIO"/> の生成処理を登録します。
        /// 登録された拡張子を持つパスに対して <see cref="GetStorageIO(string)"/> を呼び出すと、
        /// 既定の判定の代わりに登録済みの生成処理が使用されます。
        /// </summary>
        /// <param name="extension">対象の拡張子。ドット付き・大文字小文字を無視します (例: ".sqlite")。</param>
        /// <param name="factory">対応する <see cref="StorageIO"/> のインスタンスを返す生成関数。</param>
        /// <exception cref="ArgumentNullException"><paramref name="extension"/> または <paramref name="factory"/> が null です。</exception>
        /// <exception cref="ArgumentException"><paramref name="extension"/> の形式が不正です (ドットで始まっていない、または名前部分が空です)。</exception>
        public static void Register(string extension, Func<StorageIO> factory)
        {
            if (extension == null) throw new ArgumentNullException(nameof(extension));
            if (factory == null) throw new ArgumentNullException(nameof(factory));
            // For example, ".db" passes, while "db" and "." are rejected. Keys are stored as
            // given, so ".tar.gz" is accepted but never matches, because Path.GetExtension returns
            // only ".gz".
            if (extension.Length < 2 || extension[0] != '.')
            {
                throw new ArgumentException(
                    "extension は '.' で始まり、1 文字以上の名前を持つ必要があります (例: \".sqlite\")。",
                    nameof(extension));
            }
            lock (s_lock)
            {
                // Indexer assignment replaces any existing factory for the same extension instead
                // of throwing, as Add would.
                s_extensionHandlers[extension] = factory;
            }
        }

        /// <summary>指定された拡張子の登録を解除します。登録されていなかった拡張子を指定した場合は false を返します。</summary>
        public static bool Unregister(string extension)
        {
            if (extension == null) return false;
            lock (s_lock)
            {
                // Removal uses the same case-insensitive comparer, so ".SQLITE" unregisters
                // ".sqlite".
                return s_extensionHandlers.Remove(extension);
            }
        }

        /// <summary>現在登録されている拡張子を読み取り専用に取得します。</summary>
        public static IReadOnlyCollection<string> RegisteredExtensions
        {
            get
            {
                lock (s_lock)
                {
                    // The copy is made under the lock, so callers can enumerate it while other
                    // threads register or unregister.
                    return new List<string>(s_extensionHandlers.Keys);
                }
            }
        }

        /// <summary>
        /// <paramref name="szPathName"/> の拡張子が登録済みであればその生成関数を返します。
        /// パスが null・空・拡張子に関する情報を持たないパスの場合は null を返します。
        /// </summary>
        private static Func<StorageIO> TryGetRegisteredFactory(string szPathName)
        {
            if (string.IsNullOrEmpty(szPathName)) return null;

            string extension;
            // Any exception from Path.GetExtension is treated as "no registered handler" rather
            // than propagated.
            try
            {
                extension = Path.GetExtension(szPathName);
            }
            catch
            {
                return null;
            }
            // A final segment with no dot, or one ending in a dot, yields an empty extension, and
            // the lookup is skipped.
            if (string.IsNullOrEmpty(extension)) return null;

            lock (s_lock)
            {
                return s_extensionHandlers.TryGetValue(extension, out var factory) ? factory : null;
            }
        }
    }
}
