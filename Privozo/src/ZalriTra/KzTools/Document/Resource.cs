/*
 * Resource record. ResourceCode is a string view of the UPString Code, and AggregationMode is an
 * enum cast over AggForce.
 */
using Privozo.DataType;

namespace ZalriTra.KzTools.Document;

public class Resource
{
    public UPString Code { get; internal set; }
    /// <summary>
    /// Setting null stores UPString.Empty; a null Code reads back as empty.
    /// </summary>
    public string ResourceCode { get => Code?.ToString() ?? string.Empty; internal set => Code = value == null ? UPString.Empty : new UPString(value); }
    public string Name { get; set; }
    public int AggForce { get; set; }
    public AggregationMode AggregationMode
    {
        get => (AggregationMode)AggForce;
        set => AggForce = (int)value;
    }

    /// <summary>
    /// <para>Notes field of the resource.</para>
    /// </summary>
    public string Note1 { get; set; }

    public string ServerData { get; set; }
}
