/*
 * Name and value pair carrying a record number, no behavior.
 */
namespace ZalriTra.KzTools.Document;

public class ProjectAttribute
{
    public int RecordNumber { get; set; }
    public string Name { get; set; }
    public string Value { get; set; }
}
