using System;
using System.Linq;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Threading;
using System.Globalization;
using ZalriTra.KzTools.Properties;
using Privozo.Network;

namespace ZalriTra.KzTools.Util;

public static class UranUtil
{

    /// <summary>
    /// Path for HKCU\Software\ZalriTra\Privozo key
    /// </summary>
    const string Subkey = @"Software\ZalriTra\Privozo";

    /// <summary>
    /// A win32 macro <c>PRIMARYLANGID(lcid)</c>.
    /// </summary>
    internal static int PRIMARYLANGID(int lcid)
    {
        // Keeps the low 10 bits of the low word. For example, 0x0411 gives 0x11, and 0x0809 and
        // 0x0409 both give 0x09.
        return (ushort)lcid & 0x3ff;
    }

    /// <summary>
    /// Gets UI culture ID value.
    /// </summary>
    /// <returns>LCID value for this application's UI culture</returns>
    internal static int GetUiLangId()
    {
        return GetPreference("UI_LANGID");
    }

    /// <summary>
    /// Gets the preferred culture object. It is vital for gettext.NET to know which
    /// resource bundle is to be used and it differs to UI thread's culture to which
    /// gettext.NET might refer otherwise. If the culture is not set in the registry,
    /// this returns the current UI thread's culture object.
    /// </summary>
    /// <returns>The preferred culture object for UI.</returns>
    public static CultureInfo GetUICulture()
    {
        var langId = GetUiLangId();
        var primaryLangId = PRIMARYLANGID(langId);
        // 0, the default when the value is absent or the OS is not Windows, means no preference
        // was saved.
        if (langId == 0)
        {
            return CultureInfo.CurrentUICulture;
        }
        else
        {
            var candidates = CultureInfo.GetCultures(CultureTypes.AllCultures);
            // Tries an exact LCID match first, then any culture with the same primary language.
            // Only if neither exists does it fall back to CurrentCulture, not CurrentUICulture.
            return candidates.FirstOrDefault(x => x.LCID == langId) ??
            candidates.FirstOrDefault(x => PRIMARYLANGID(x.LCID) == primaryLangId) ??
            CultureInfo.CurrentCulture;
        }
    }

    public static void SetUICulture()
    {
        Thread.CurrentThread.CurrentUICulture = GetUICulture();
    }

    public static void AvoidJapaneseCalendar()
    {
        // Swaps only the date format for the default ja-JP one, so other culture settings stay as
        // they are.
        if (Thread.CurrentThread.CurrentCulture.DateTimeFormat.Calendar is JapaneseCalendar)
        {
            var culture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
            culture.DateTimeFormat = new CultureInfo("ja-JP", false).DateTimeFormat;
            Thread.CurrentThread.CurrentCulture = culture;
        }
    }

    public static string GetTextPreference(string name, string defaultValue = "")
    {
        // The registry exists only on Windows; other platforms always get the default.
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        { return defaultValue; }

        using (var key = Registry.CurrentUser.OpenSubKey(Subkey))
        {
            if (key != null)
            {
                return Convert.ToString(key.GetValue(name, defaultValue));
            }
        }

        return defaultValue;
    }

    public static int GetPreference(string name, int defaultValue = 0)
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        { return defaultValue; }

        using (var key = Registry.CurrentUser.OpenSubKey(Subkey))
        {
            if (key != null)
            {
                // Throws if the stored value cannot be converted to an int.
                return Convert.ToInt32(key.GetValue(name, defaultValue));
            }
        }

        return defaultValue;
    }

    public static string GetUnsortedNodeName(TreeId treeId = TreeId.Unknown)
    {
        if (treeId == TreeId.Resource)
        {
            return Resources.UNSORTED_RESOURCE_NODE_NAME;
        }
        else
        {
            return Resources.UNSORTED_NODE_NAME;
        }
    }

}
