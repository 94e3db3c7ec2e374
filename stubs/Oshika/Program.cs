// Stand-in for the scheduling engine Oshika.exe, which can't be had here. It is started by
// OshikaWrapper with the same four arguments: the options XML, the input .kzd, the output .kzd
// and the error text file. It reads the options as SchedulingOptions (a file that does not parse
// gives a message in the error file and exit code 1), opens the input with the library's own
// KZCommand, and does a plain forward pass: each task bar and milestone is moved so that it starts
// no earlier than the latest finish of its predecessors over the links, keeping its length. It
// leaves out everything else the engine does: no option is honoured, no calendar, lead, link
// type, resource levelling, backward pass or float is computed.
using System.Text;
using System.Xml.Serialization;
using Privozo.Network;
using Privozo.NetworkCommand;
using ZalriTra.KzdLib.Kamui;

if (args.Length != 4)
{
    Console.Error.WriteLine("usage: Oshika <options.xml> <input.kzd> <output.kzd> <errors.txt>");
    return 2;
}
var (optionsPath, inputPath, outputPath, errorPath) = (args[0], args[1], args[2], args[3]);

try
{
    using var reader = new StreamReader(optionsPath);
    new XmlSerializer(typeof(SchedulingOptions)).Deserialize(reader);
}
catch (InvalidOperationException e)
{
    File.WriteAllText(errorPath, "Invalid scheduling options: " + (e.InnerException ?? e).Message, Encoding.UTF8);
    return 1;
}

var cmd = KzCommandExtensions.LoadDocumentFrom(inputPath);
ForwardPass(cmd.Document);
cmd.SaveDocument(outputPath);
return 0;

// Visits the bars in link order (predecessors first) and moves each task bar and milestone after
// them.
static void ForwardPass(KZDocument doc)
{
    var waiting = doc.ActivityBars.ToDictionary(a => a, a => a.Constraints.Count(c => c.Subsequent == a));
    var ready = new Queue<ActivityBar>(waiting.Where(kv => kv.Value == 0).Select(kv => kv.Key));
    while (ready.Count > 0)
    {
        var bar = ready.Dequeue();
        var latestFinish = bar.Constraints.Where(c => c.Subsequent == bar)
            .Select(c => c.Precedence.FinishDate).Max();
        if ((bar.IsTaskBar || bar.IsMilestone) && latestFinish is DateTime earliest && bar.Schedule is { } schedule
            && schedule.Start < earliest)
        {
            bar.Schedule = new(earliest, earliest + (schedule.End - schedule.Start));
        }
        foreach (var next in bar.Constraints.Where(c => c.Precedence == bar).Select(c => c.Subsequent))
        {
            if (--waiting[next] == 0)
                ready.Enqueue(next);
        }
    }
}
