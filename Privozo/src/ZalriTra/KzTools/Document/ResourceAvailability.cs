/*
 * Quantity of a resource over a From to To span; ResourceCode reads and writes the UPString Code.
 */
using System;
using Privozo.DataType;

namespace ZalriTra.KzTools.Document;

public class ResourceAvailability
{
    public UPString Code { get; set; }
    public string ResourceCode { get => Code?.ToString() ?? string.Empty; set => Code = value == null ? UPString.Empty : new UPString(value); }
    public DateTime From { get; set; }
    public DateTime To { get; set; }
    public double Quantity { get; set; }
}
