// Example: makes a small project document, saves and opens it, and schedules it through the
// engine. Usage: Example <path of the engine>  (or set OSHIKA_PATH)
using Privozo.Network;
using Privozo.NetworkCommand;
using ZalriTra.KzdLib.Kamui;
using ZalriTra.KzTools.Document;
using ZalriTra.KzTools.Util;

// The first argument wins over OSHIKA_PATH; with neither, the program stops before any document is
// made.
var enginePath = args.FirstOrDefault() ?? Environment.GetEnvironmentVariable("OSHIKA_PATH")
    ?? throw new ArgumentException("Give the engine's path as the argument or in OSHIKA_PATH.");

var cmd = new KZCommand(new KZDocument());
cmd.InitializeDocument();
cmd.Document.ProjectTitle = "Warehouse";

// A group with three linked activities and a milestone.
var group = cmd.InsertGroupNode(cmd.Document.GetRootNode(TreeId.Tree1), 0);
group.Code = "W1";
group.Name = "Structure";
var leaf = cmd.InsertLeafNode(group);
// Every bar made here is moved onto the same leaf node, so they share one row.
ActivityBar Activity(string name, DateTime start, int days)
{
    var bar = cmd.CreateActivityBar();
    bar.Name = name;
    // AddDays counts whole calendar days of 24 hours, not work days: 3 days from 08:00 ends at
    // 08:00 three days later.
    bar.Schedule = new(start, start.AddDays(days));
    cmd.MoveBar(bar, leaf);
    return bar;
}
var start = new DateTime(2027, 1, 4, 8, 0, 0);
var foundation = Activity("基礎工事 Foundation", start, 3);
var frame = Activity("Frame", start, 4);
var roof = Activity("Roof", start.AddDays(2), 2);
var handover = cmd.CreateMilestone();
handover.Name = "Handover";
// Equal start and end give the milestone zero length.
handover.Schedule = new(start, start);
// The links chain foundation, frame, roof and handover, while their schedules overlap, so the
// engine has something to move.
cmd.CreateConstraint(foundation, frame);
cmd.CreateConstraint(frame, roof);
cmd.CreateConstraint(roof, handover);

// A resource assigned to one activity.
cmd.InsertNewResourceMaster("crane", "Tower crane");
cmd.InsertResourceBar(frame, -1, "CRANE");

// A work calendar: 08:00-12:00 and 13:00-17:00 on weekdays.
CalendarData Rest(string from, string until, DayOfWeek? day = null) => new()
{
    DateFrom = new DateTime(2027, 1, 1), DateUntil = new DateTime(2027, 12, 31),
    TimeFrom = from, TimeUntil = until, DayOfWeek = day, Type = WorkPatternType.REST,
};
// Only rest rows are given and work is what remains: 08:00 to 12:00 and 13:00 to 17:00, 480
// minutes a day, with Saturday and Sunday rest all day.
cmd.Document.Calendars[1] = Calendar.BuildCalendar(1, "Office", [
    Rest("00:00", "08:00"), Rest("12:00", "13:00"), Rest("17:00", "24:00"),
    Rest("00:00", "24:00", DayOfWeek.Saturday), Rest("00:00", "24:00", DayOfWeek.Sunday)]);
cmd.SaveCalendars();

// The using declaration deletes the folder when the program ends.
using var folder = new TemporaryDirectory();
var path = Path.Combine(folder.Path, "warehouse.kzd");
cmd.SaveDocument(path);
// The document is read back from the file, so the engine runs on what was saved rather than on
// cmd's document.
var doc = KzCommandExtensions.LoadDocumentFrom(path).Document;
Console.WriteLine($"Saved and opened {Path.GetFileName(path)}: \"{doc.ProjectTitle}\"");

// The engine's result is read back into the same document, with new bar objects.
var before = doc.ActivityBars.ToDictionary(b => b.Name, b => b.StartDate);
var engine = new OshikaWrapper { OshikaPath = enginePath };
var exitCode = engine.Run(doc, new SchedulingOptions());
Console.WriteLine($"Engine exit code {exitCode}, valid: {engine.Valid}, errors: \"{engine.Errors}\"");

Console.WriteLine("Activities (start before -> start .. finish after):");
// ThenBy puts a milestone after a task bar with the same start.
foreach (var bar in doc.ActivityBars.OrderBy(b => b.StartDate).ThenBy(b => b.IsMilestone))
    Console.WriteLine($"  {bar.Name,-20} {before[bar.Name]:yyyy-MM-dd HH:mm} -> {bar.StartDate:yyyy-MM-dd HH:mm} .. {bar.FinishDate:yyyy-MM-dd HH:mm}");
Console.WriteLine("Links:");
foreach (var link in doc.Constraints)
    Console.WriteLine($"  {link.Precedence.Name} -> {link.Subsequent.Name}");
foreach (var resourceBar in doc.ResourceBars)
    Console.WriteLine($"Resource: {resourceBar.S_RES_CODE} ({doc.GetResources().Single(r => r.Code == resourceBar.S_RES_CODE?.ToString()).Name}) on {resourceBar.GetActivityBar().Name}");
var office = doc.Calendars[1];
// With the rest rows above, Monday 08:00 to Friday 17:00 holds five days of 480 work minutes, 2400
// in all.
Console.WriteLine($"Calendar {office.Name}: work from Mon 2027-01-04 08:00 to Fri 2027-01-08 17:00 = "
    + $"{office.CalcWorkTime(new DateTime(2027, 1, 4, 8, 0, 0), new DateTime(2027, 1, 8, 17, 0, 0))} minutes");
