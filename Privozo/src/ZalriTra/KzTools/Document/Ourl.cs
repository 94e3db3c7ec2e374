/*
 * Link record with display name, address and status; UrlType defaults to the shared GENERAL value.
 */
using Privozo.DataType;

namespace ZalriTra.KzTools.Document;

public class Ourl
{
    public int Rn { get; set; }
    public UPString UrlType { get; set; } = GENERAL;
    public string DisplayName { get; set; }
    public string Url { get; set; }
    public uint Status { get; set; }

    public static UPString GENERAL = new("GENERAL");
}
