/*
 * Plain string key and value pair, with no behavior.
 */
namespace ZalriTra.KzTools.Document;

public class Ohide
{
    public string Key { get; set; }
    public string Value { get; set; }
}
