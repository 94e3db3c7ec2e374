/*
 * Tests that run a scheduling engine through OshikaWrapper, which is given the path of an
 * executable. Chain builds activities A, B and C and an End milestone, linked in that order, with
 * dates that break the links; a successful run moves each one to start when its predecessor
 * finishes. Other tests use small shell scripts as the engine to check how arguments are passed,
 * how errors are read, whether temporary files are deleted and whether a run past its timeout is
 * killed. The remaining tests check that the engine in the output directory rejects bad options
 * and what XML SchedulingOptions writes. The shell scripts, Unix file modes and /proc make those
 * tests Unix-only.
 */
using Privozo.Network;
using Privozo.NetworkCommand;
using Xunit;
using ZalriTra.KzdLib.Kamui;
using ZalriTra.KzTools.Util;

namespace Tests;

public class SchedulingTests
{
    /// <summary>
    /// An engine executable expected in the test output directory.
    /// </summary>
    static readonly string StandIn = Path.Combine(AppContext.BaseDirectory, "Oshika");

    static (KZDocument doc, ActivityBar a, ActivityBar b, ActivityBar c) Chain()
    {
        var cmd = new KZCommand(new KZDocument());
        cmd.InitializeDocument();
        // Each bar starts at 08:00 on startDay and lasts the given number of whole days.
        ActivityBar Bar(string name, int startDay, int days)
        {
            var bar = cmd.CreateActivityBar();
            bar.Name = name;
            bar.Schedule = new(new DateTime(2027, 1, startDay, 8, 0, 0), new DateTime(2027, 1, startDay + days, 8, 0, 0));
            return bar;
        }
        // A runs from the 4th to the 6th, B from the 5th to the 7th and C from the 3rd to the 4th,
        // so B overlaps A and C starts before B.
        var (a, b, c) = (Bar("A", 4, 2), Bar("B", 5, 2), Bar("C", 3, 1));
        cmd.CreateConstraint(a, b);
        cmd.CreateConstraint(b, c);
        var end = cmd.CreateMilestone();
        end.Name = "End";
        // The milestone has zero length and is placed on the 3rd, before C, so it also has to
        // move.
        end.Schedule = new(new DateTime(2027, 1, 3, 8, 0, 0), new DateTime(2027, 1, 3, 8, 0, 0));
        cmd.CreateConstraint(c, end);
        return (cmd.Document, a, b, c);
    }

    /// <summary>
    /// A has no predecessor and stays on the 4th. B moves to A's finish on the 6th and keeps its 2
    /// days, ending on the 8th. C then runs from the 8th to the 9th, and End lands on the 9th. A
    /// zero exit code, Valid and empty Errors are also required.
    /// </summary>
    static void AssertScheduled(KZDocument doc, int exitCode, OshikaWrapper wrapper)
    {
        Assert.Equal(0, exitCode);
        Assert.True(wrapper.Valid);
        Assert.Equal("", wrapper.Errors);
        var byName = doc.ActivityBars.ToDictionary(x => x.Name);
        Assert.Equal(new DateTime(2027, 1, 4, 8, 0, 0), byName["A"].StartDate);
        Assert.Equal(new DateTime(2027, 1, 6, 8, 0, 0), byName["B"].StartDate);
        Assert.Equal(new DateTime(2027, 1, 8, 8, 0, 0), byName["B"].FinishDate);
        Assert.Equal(new DateTime(2027, 1, 8, 8, 0, 0), byName["C"].StartDate);
        Assert.Equal(new DateTime(2027, 1, 9, 8, 0, 0), byName["C"].FinishDate);
        Assert.Equal(new DateTime(2027, 1, 9, 8, 0, 0), byName["End"].StartDate);
        Assert.Equal(new DateTime(2027, 1, 9, 8, 0, 0), byName["End"].FinishDate);
    }

    // Like a UI thread blocked in Run: work posted back to it never runs.
    sealed class BlockedContext : SynchronizationContext
    {
        /// <summary>
        /// Drops every posted callback, so a Run that waited for work posted back to the caller's
        /// context would never return.
        /// </summary>
        public override void Post(SendOrPostCallback d, object? state) { }
    }

    [Fact]
    public void EngineMovesSuccessorsAfterTheirPredecessors()
    {
        var (doc, _, _, _) = Chain();
        var wrapper = new OshikaWrapper { OshikaPath = StandIn };
        var exitCode = -1;
        // Run is called on its own thread with the blocking context installed. Joining within 30
        // seconds shows that Run finishes without anything posted to that context.
        var caller = new Thread(() =>
        {
            SynchronizationContext.SetSynchronizationContext(new BlockedContext());
            exitCode = wrapper.Run(doc, new SchedulingOptions());
        }) { IsBackground = true };
        caller.Start();
        Assert.True(caller.Join(TimeSpan.FromSeconds(30)));
        AssertScheduled(doc, exitCode, wrapper);
    }

    [Fact]
    public async Task RunAsyncSchedulesTheSameDocument()
    {
        var (doc, _, _, _) = Chain();
        var wrapper = new OshikaWrapper { OshikaPath = StandIn };
        // The async path must leave the document with the same dates as the blocking Run.
        AssertScheduled(doc, await wrapper.RunAsync(doc, new SchedulingOptions()), wrapper);
    }

    /// <summary>
    /// Writes a /bin/sh script and makes it executable by its owner so the wrapper can start it as
    /// the engine.
    /// </summary>
    static string Script(TemporaryDirectory dir, string body)
    {
        var path = Path.Combine(dir.Path, "engine.sh");
        File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
        File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        return path;
    }

    [Fact]
    public void EngineWithoutOutputLeavesTheRunInvalidAndItsErrorsReachTheCaller()
    {
        using var dir = new TemporaryDirectory();
        var argsFile = Path.Combine(dir.Path, "args");
        // The script records its arguments and writes "boom" into the fourth one, the error file,
        // without producing an output document.
        var wrapper = new OshikaWrapper { OshikaPath = Script(dir, $"echo \"$@\" > '{argsFile}'; printf 'boom' > \"$4\"") };
        var (doc, _, b, _) = Chain();

        // The script exits with 0, yet the run is invalid because no output was written, and the
        // error file's text comes back as Errors.
        Assert.Equal(0, wrapper.Run(doc, new SchedulingOptions()));
        Assert.False(wrapper.Valid);
        Assert.Equal("boom", wrapper.Errors);
        // B keeps its original start on the 5th, so an invalid run leaves the document's dates
        // alone.
        Assert.Equal(new DateTime(2027, 1, 5, 8, 0, 0), b.StartDate);
        var paths = File.ReadAllText(argsFile).Trim().Split(' ');
        // The engine gets four paths: options XML, input document, output document and error text.
        Assert.Equal(new[] { ".xml", ".kzd", ".kzd", ".txt" }, paths.Select(Path.GetExtension));
        // All four temporary files are gone once Run returns.
        Assert.All(paths, p => Assert.False(File.Exists(p)));
    }

    [Fact]
    public void EngineRunningPastTheTimeoutIsKilled()
    {
        using var dir = new TemporaryDirectory();
        var pidFile = Path.Combine(dir.Path, "pid");
        // exec replaces the shell with sleep, so the PID written is the one of the process that
        // must be killed.
        var wrapper = new OshikaWrapper { OshikaPath = Script(dir, $"echo $$ > '{pidFile}'; exec sleep 30") };
        var (doc, _, _, _) = Chain();

        // With a 2-second timeout, Run throws an AggregateException whose inner exception is a
        // TimeoutException.
        var thrown = Assert.Throws<AggregateException>(() => wrapper.Run(doc, new SchedulingOptions(), TimeSpan.FromSeconds(2)));
        Assert.IsType<TimeoutException>(thrown.InnerException);
        var pid = int.Parse(File.ReadAllText(pidFile));
        // Within 5 seconds the process has either left /proc or shows state Z in its stat line,
        // meaning it has ended.
        Assert.True(SpinWait.SpinUntil(() => !Directory.Exists($"/proc/{pid}") || File.ReadAllText($"/proc/{pid}/stat").Contains(") Z "), 5000));
    }

    [Fact]
    public void StandInRefusesOptionsThatDoNotParse()
    {
        using var dir = new TemporaryDirectory();
        string In(string name, string text = "") { var p = Path.Combine(dir.Path, name); File.WriteAllText(p, text); return p; }
        // Arguments are in the order the wrapper uses, with an options file that is not a
        // ScheduleOptions document.
        var args = new[] { In("o.xml", "<notOptions/>"), In("in.kzd"), In("out.kzd"), In("err.txt") };
        using var engine = System.Diagnostics.Process.Start(StandIn, args);
        engine.WaitForExit();

        // The engine exits with 1 and writes the reason into the error file, the fourth argument.
        Assert.Equal(1, engine.ExitCode);
        Assert.StartsWith("Invalid scheduling options", File.ReadAllText(args[3]));
    }

    [Fact]
    public void OptionsSerializeToTheEngineContract()
    {
        var options = new SchedulingOptions
        {
            Direction = ScheduleDirection.Backward,
            Priorities = { new PriorityItem { Key = PrioirtyItemKey.TotalFloat } },
        };
        var writer = new StringWriter();
        options.Serialize(writer);
        // The string overload's output can start with a byte-order mark, which XDocument.Parse
        // would reject, so it is trimmed first.
        var xml = System.Xml.Linq.XDocument.Parse(options.Serialize().TrimStart('\uFEFF')).Root;

        // The writer overload and the string overload must produce the same XML.
        Assert.Equal(System.Xml.Linq.XDocument.Parse(writer.ToString()).Root.ToString(), xml.ToString());
        Assert.Equal("ScheduleOptions", xml.Name.LocalName);
        Assert.False(xml.Attributes().Any());
        // The root has no attributes, and its child elements must appear in exactly this order.
        Assert.Equal(new[] { "direction", "earlyTarget", "lateTarget", "limitType", "priorities", "requirement", "saveOptions",
            "startCalendar", "crashing", "slowDown", "alternativePattern" }, xml.Elements().Select(e => e.Name.LocalName));
        Assert.Equal("Backward", (string)xml.Element("direction"));
        // Values not set here appear with their defaults: ResourceLimitLogicLoose for limitType,
        // an empty saveOptions element and DelaySchedule for alternativePattern.
        Assert.Equal("ResourceLimitLogicLoose", (string)xml.Element("limitType"));
        Assert.Equal("TotalFloat", (string)xml.Element("priorities").Element("sortKey").Element("key"));
        Assert.True(xml.Element("saveOptions").IsEmpty);
        Assert.Equal("DelaySchedule", (string)xml.Element("alternativePattern"));
    }
}
