/*
 * Picks the text encoding used for storage I/O. Non-Windows platforms get UTF-8. On Windows, a
 * per-user registry value chooses between the current culture's ANSI code page and UTF-8. A module
 * initializer registers the code-pages provider so that Encoding.GetEncoding can resolve ANSI code
 * pages.
 */
using Microsoft.Win32;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Text;

namespace Privozo.IO
{
    public abstract class AbstractStorageIO
    {
        /// <summary>
        /// プラットフォームに基づいた既定の文字エンコーディングを取得する。
        /// Windows：設定 KZD_ENCODING_IS_ACP が 1 なら ANSI (CP_ACP)、それ以外は UTF-8 (設定を読めない場合は ANSI)
        /// その他：UTF-8
        /// </summary>
        public static Encoding GetDefaultEncoding()
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return Encoding.UTF8;

            // Resolved before the registry is read so that both the success path and the catch
            // path can return it.
            var ansi = GetAnsiEncoding();

            using (RegistryKey rkResult = Registry.CurrentUser.OpenSubKey(@"SoftWare\Zalritra\Privozo"))
            {
                try
                {
                    // A missing key (null rkResult), a missing value or a non-int value throws
                    // inside this try and falls back to ANSI; an int of 1 selects ANSI and any
                    // other int selects UTF-8.
                    return ((int)rkResult.GetValue("KZD_ENCODING_IS_ACP") == 1) ? ansi : Encoding.UTF8;
                }
                catch
                {
                    return ansi;
                }
            }
        }

        /// <summary>
        /// Windows の ANSI (ACP) エンコーディングを取得する (取得不能時は UTF-8 にフォールバック)。
        /// </summary>
        internal static Encoding GetAnsiEncoding()
        {
            int codePage = CultureInfo.CurrentCulture.TextInfo.ANSICodePage;
            try
            {
                // A code page of 0 or below, or one GetEncoding cannot resolve, falls back to
                // UTF-8.
                return codePage > 0 ? Encoding.GetEncoding(codePage) : Encoding.UTF8;
            }
            catch
            {
                return Encoding.UTF8;
            }
        }
    }

    /// <summary>
    /// <see cref="CodePagesEncodingProvider.Instance"/> の登録を
    /// モジュールの初期化時に行い、コードページ エンコーディングを使えるようにする。
    /// </summary>
    internal static class EncodingBootstrap
    {
        /// <summary>
        /// Runs before other code in the module executes, so the code-page encodings are already
        /// registered when GetAnsiEncoding first calls GetEncoding.
        /// </summary>
        [ModuleInitializer]
        internal static void Initialize() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
    }
}
