/*
 * Exercises the working-time calendar. Records of rest and holiday spans are built into a
 * Calendar, and its WorkPattern answers several questions: the work time between two instants, the
 * end of an added duration, whether a day is a holiday or an instant is rest, sequential day
 * numbers, and the borders between rest and work. Most tests build the same office week through
 * Office and Rest and compare against results traced by hand in 2027, where 1 January is a Friday.
 * The document tests set Calendars entries, call SaveCalendars before SaveDocument, then reopen
 * the file and repeat the checks. The merge test copies calendars between two documents and
 * confirms the saved file shows the same keys.
 */
using KZCalendar;
using Privozo.Network;
using Privozo.NetworkCommand;
using Xunit;
using ZalriTra.KzTools.Document;
using static ZalriTra.KzTools.Document.WorkPatternAddingMode;

namespace Tests;

public class CalendarTests
{
    /// <summary>
    /// Default date span of every record made by Rest; the tests expect plain continuous time
    /// before and after it.
    /// </summary>
    static readonly DateTime Y0 = new(2027, 1, 1), Y1 = new(2027, 12, 31);
    /// <summary>
    /// Tick lengths used to turn tick differences and border times into days and minutes.
    /// </summary>
    static readonly long Day = TimeSpan.TicksPerDay, Min = TimeSpan.TicksPerMinute;

    /// <summary>
    /// Builds one CalendarData record spanning all of 2027 unless d0 and d1 are given; a null dow
    /// applies it to every day, and REST is the default type. The tests pass empty times for
    /// whole-day records, and one such record is stored back as a holiday from minute 0 to 1440.
    /// </summary>
    static CalendarData Rest(string from, string until, DayOfWeek? dow = null,
        WorkPatternType type = WorkPatternType.REST, DateTime? d0 = null, DateTime? d1 = null)
        => new() { DateFrom = d0 ?? Y0, DateUntil = d1 ?? Y1, TimeFrom = from, TimeUntil = until, DayOfWeek = dow, Type = type };

    /// <summary>
    /// A five-day office week: every day rests 00:00–08:00, 12:00–13:00 and 17:00–24:00, leaving
    /// 08–12 and 13–17, which is 480 working minutes; Saturday and Sunday are whole-day holidays.
    /// </summary>
    static CalendarData[] Office() =>
    [
        Rest("00:00", "08:00"), Rest("12:00", "13:00"), Rest("17:00", "24:00"),
        Rest("00:00", "24:00", DayOfWeek.Saturday, WorkPatternType.HOL),
        Rest("00:00", "24:00", DayOfWeek.Sunday, WorkPatternType.HOL),
    ];

    static DateTime D(int m, int d, int h = 0, int min = 0) => new(2027, m, d, h, min, 0);

    /// <summary>
    /// Checks shared by the built calendar and the reloaded one. 4 January 2027 is a Monday, so
    /// Monday 08:00 to Friday 17:00 is 5 × 480 = 2400 minutes. Friday 08:00 to Monday 17:00 is 480
    /// + 480, because the weekend adds nothing. Friday 16:00 plus 120 takes 60 minutes to 17:00 and
    /// 60 more from Monday 08:00.
    /// </summary>
    static void AssertOffice(Calendar c)
    {
        Assert.Equal(2400, c.CalcWorkTime(D(1, 4, 8), D(1, 8, 17)));
        Assert.Equal(960, c.CalcWorkTime(D(1, 8, 8), D(1, 11, 17)));
        Assert.Equal(D(1, 11, 9), c.AddDuration(D(1, 8, 16), 120, EARLY));
        // 240 minutes from 08:00 end exactly where the 12:00 rest begins: EARLY returns the start
        // of that rest, LATE its end at 13:00.
        Assert.Equal(D(1, 4, 12), c.AddDuration(D(1, 4, 8), 240, EARLY));
        Assert.Equal(D(1, 4, 13), c.AddDuration(D(1, 4, 8), 240, LATE));
        Assert.True(c.IsHoliday(D(1, 9)));
        Assert.False(c.IsHoliday(D(1, 11)));
    }

    [Fact]
    public void OfficeCalendarComputesAndSurvivesTheDocument()
    {
        var office = Calendar.BuildCalendar(1, "Office", Office());
        AssertOffice(office);
        // The continuous calendar counts every minute: 16:00 plus 600 minutes is 02:00 the next
        // day, and the difference gives 600 back.
        Assert.Equal(D(1, 9, 2), Calendar.Continuous.AddDuration(D(1, 8, 16), 600, EARLY));
        Assert.Equal(600, Calendar.Continuous.CalcWorkTime(D(1, 8, 16), D(1, 9, 2)));

        using var dir = new ZalriTra.KzTools.Util.TemporaryDirectory();
        var path = Path.Combine(dir.Path, "plan.kzd");
        var cmd = new KZCommand(new KZDocument());
        cmd.InitializeDocument();
        cmd.Document.Calendars[1] = office;
        // The calendar set on Calendars is stored through SaveCalendars before SaveDocument writes
        // the file; the reopened file then holds the continuous default calendar 0 beside calendar
        // 1.
        cmd.SaveCalendars();
        cmd.SaveDocument(path);

        var cals = KzCommandExtensions.LoadDocumentFrom(path).Document.Calendars;
        Assert.Equal(new[] { 0, 1 }, cals.Keys.Order());
        Assert.Equal("Office", cals[1].Name);
        AssertOffice(cals[1]);
        Assert.True(cals[0].WorkPattern.IsContinuous);
    }

    /// <summary>
    /// A fresh document after InitializeDocument, from which the later tests read Calendars, trees
    /// and tables.
    /// </summary>
    static KZCommand NewDoc()
    {
        var cmd = new KZCommand(new KZDocument());
        cmd.InitializeDocument();
        return cmd;
    }

    [Fact]
    public void EarlyAndLateSplitAtEveryRestBorder()
    {
        var c = Calendar.BuildCalendar(1, "Office", Office());
        // end of a day, end of a week, an exact multiple of days, a start inside rest
        Assert.Equal(D(1, 4, 17), c.AddDuration(D(1, 4, 8), 480, EARLY));
        Assert.Equal(D(1, 5, 8), c.AddDuration(D(1, 4, 8), 480, LATE));
        // Friday 09:00 plus 420 minutes (180 before noon, 240 after) ends at 17:00; LATE carries
        // over the weekend to Monday 08:00.
        Assert.Equal(D(1, 8, 17), c.AddDuration(D(1, 8, 9), 420, EARLY));
        Assert.Equal(D(1, 11, 8), c.AddDuration(D(1, 8, 9), 420, LATE));
        // 960 minutes are exactly two working days, so the split falls at Tuesday 17:00 or
        // Wednesday 08:00.
        Assert.Equal(D(1, 5, 17), c.AddDuration(D(1, 4, 8), 960, EARLY));
        Assert.Equal(D(1, 6, 8), c.AddDuration(D(1, 4, 8), 960, LATE));
        // A start on Saturday inside rest counts from Monday 08:00 and reaches 09:00.
        Assert.Equal(D(1, 11, 9), c.AddDuration(D(1, 9, 10), 60, EARLY));
        // A zero duration at a rest border lands on one side of the rest: from Monday 08:00 EARLY
        // goes back to Friday 17:00, and from Friday 17:00 LATE goes on to Monday 08:00.
        Assert.Equal(D(1, 8, 17), c.AddDuration(D(1, 11, 8), 0, EARLY));
        Assert.Equal(D(1, 11, 8), c.AddDuration(D(1, 8, 17), 0, LATE));
        var cal = c.WorkPattern;
        // A rest span includes its start and excludes its end: 12:00 is rest and 13:00 is work.
        Assert.True(cal.IsRest(D(1, 4, 12).Ticks));
        Assert.False(cal.IsRest(D(1, 4, 13).Ticks));
        Assert.True(cal.IsRest(D(1, 9, 10).Ticks));
    }

    [Fact]
    public void WeekdayRecordsStartOnTheirWeekdayInsideTheRange()
    {
        // 2027-01-07 is a Thursday: no Wednesday until the 13th
        var none = Calendar.BuildCalendar(2, "W", [Rest("", "", DayOfWeek.Wednesday, d0: D(1, 7), d1: D(1, 12))]);
        // With no Wednesday inside 7–12 January the record adds no rest, so the calendar stays
        // continuous.
        Assert.True(none.WorkPattern.IsContinuous);
        // Wednesdays 13, 20 and 27 fall inside the range, so the 21 whole days from 7 to 28
        // January lose three hours.
        var wed = Calendar.BuildCalendar(2, "W", [Rest("09:00", "10:00", DayOfWeek.Wednesday, d0: D(1, 7), d1: D(1, 27))]);
        Assert.Equal(21 * 24 * 60 - 3 * 60, wed.CalcWorkTime(D(1, 7), D(1, 28)));
        // On 13 January, 08:00 plus 90 minutes works 60, skips 09:00–10:00 and ends at 10:30. 3
        // February and 6 January lie outside the range, so the same sum ends at 09:30.
        Assert.Equal(D(1, 13, 10, 30), wed.AddDuration(D(1, 13, 8), 90, EARLY));
        Assert.Equal(D(2, 3, 9, 30), wed.AddDuration(D(2, 3, 8), 90, EARLY));
        Assert.Equal(D(1, 6, 9, 30), wed.AddDuration(D(1, 6, 8), 90, EARLY));
    }

    [Fact]
    public void AllRestDayIsAHolidayThatAddsNoWorkOrSequentialDay()
    {
        // Adds a whole-day rest on Wednesday 6 January to the office week. It becomes a holiday,
        // so Monday to Friday holds 4 × 480 = 1920 minutes, and Tuesday 16:00 plus 120 ends on
        // Thursday at 09:00.
        var data = Office().Append(Rest("", "", d0: D(1, 6), d1: D(1, 6))).ToArray();
        var c = Calendar.BuildCalendar(1, "Office", data);
        Assert.True(c.IsHoliday(D(1, 6, 10)));
        Assert.Equal(1920, c.CalcWorkTime(D(1, 4, 8), D(1, 8, 17)));
        Assert.Equal(D(1, 7, 9), c.AddDuration(D(1, 5, 16), 120, EARLY));
        Assert.Equal(D(1, 7, 8), c.AddDuration(D(1, 5, 8), 480, LATE));
        var cal = c.WorkPattern;
        // Sequential days count only working days: the holiday Wednesday shares Tuesday's number,
        // Thursday is one more, and Monday the 11th is three more, following Friday.
        long tue = cal.TimeToSequentialDay(D(1, 5, 10).Ticks);
        Assert.Equal(tue, cal.TimeToSequentialDay(D(1, 6, 10).Ticks));
        Assert.Equal(tue + 1, cal.TimeToSequentialDay(D(1, 7).Ticks));
        Assert.Equal(tue + 3, cal.TimeToSequentialDay(D(1, 11).Ticks));
        // With false, SequentialDayToTime gives the start of the first calendar day of a
        // sequential day; with true, as the asserts show, Tuesday gives the start of Wednesday 6
        // January and Friday (tue + 2) gives the start of Sunday 10 January.
        Assert.Equal(D(1, 5).Ticks, cal.SequentialDayToTime(tue, false));
        Assert.Equal(D(1, 6).Ticks, cal.SequentialDayToTime(tue, true));
        Assert.Equal(D(1, 10).Ticks, cal.SequentialDayToTime(tue + 2, true));
        Assert.Equal(D(1, 11).Ticks, cal.SequentialDayToTime(tue + 3, false));

        // CreateRecords turns the pattern back into records. Exactly one of them covers 6 January
        // for every day or for Wednesday (3 on the 0 = Sunday scale), stored as type 1, holiday,
        // from minute 0 to 1440.
        cal.CreateRecords(out var records);
        var hol = Assert.Single(records, r => r.dateFrom0000 <= D(1, 6) && D(1, 6) <= r.dateUntil0000
            && (r.dayOfWeek_0SunTo6Sat_Minus1ForEveryday < 0 || r.dayOfWeek_0SunTo6Sat_Minus1ForEveryday == 3));
        Assert.Equal((1, 0, 1440), (hol.nType_0ForRest_1ForHol_2ForWork, hol.timeFrom_0To1439, hol.timeTo_1To1440));
    }

    [Fact]
    public void BeforeTheFirstAndAfterTheLastDateTimeIsWork()
    {
        var c = Calendar.BuildCalendar(1, "Office", Office());
        var cal = c.WorkPattern;
        // Instants two hours before the first date of the records and two hours after the last.
        var before = new DateTime(2026, 12, 31, 22, 0, 0);
        var after = new DateTime(2028, 1, 1, 2, 0, 0);
        // Outside the record span every minute is work. 22:00 to midnight is 120 minutes, plus
        // Friday 1 January 08:00–09:00, giving 180. Friday 31 December 16:00–17:00 plus two hours
        // of 2028 is again 180.
        Assert.Equal(180, c.CalcWorkTime(before, D(1, 1, 9)));
        Assert.Equal(180, c.CalcWorkTime(D(12, 31, 16), after));
        Assert.Equal(D(1, 1, 9), c.AddDuration(before, 180, EARLY));
        Assert.Equal(after, c.AddDuration(D(12, 31, 16), 180, EARLY));
        Assert.Equal(before, c.AddDuration(before, 0, EARLY));
        Assert.False(c.IsHoliday(new DateTime(2026, 12, 27)));
        Assert.False(c.IsHoliday(new DateTime(2028, 1, 8)));
        Assert.False(cal.IsRest(before.Ticks) || cal.IsRest(after.Ticks));
        // The sequential day of 1 January equals its plain day count, ticks divided by
        // TicksPerDay, and the day before it is one less.
        long jan1 = D(1, 1).Ticks / Day;
        Assert.Equal(jan1, cal.TimeToSequentialDay(D(1, 1, 10).Ticks));
        Assert.Equal(jan1 - 1, cal.TimeToSequentialDay(before.Ticks));
        long dec31 = cal.TimeToSequentialDay(D(12, 31, 10).Ticks);
        // 2027 has 261 weekdays, so 31 December is 260 days after 1 January. After the span each
        // calendar day counts again, so 2 January 2028 is two more, and its true and false times
        // are the same midnight.
        Assert.Equal(jan1 + 260, dec31);
        Assert.Equal(dec31 + 2, cal.TimeToSequentialDay(new DateTime(2028, 1, 2, 5, 0, 0).Ticks));
        Assert.Equal(new DateTime(2028, 1, 2).Ticks, cal.SequentialDayToTime(dec31 + 2, false));
        Assert.Equal(new DateTime(2028, 1, 2).Ticks, cal.SequentialDayToTime(dec31 + 2, true));
        Assert.Equal(before.Date.Ticks, cal.SequentialDayToTime(jan1 - 1, true));
    }

    [Fact]
    public void BordersAlternateRestAndWorkOverTheYear()
    {
        var cal = Calendar.BuildCalendar(1, "Office", Office()).WorkPattern;
        // FirstBorder reports tick 0 as work; NextBorder then walks each change between rest and
        // work until it returns false.
        cal.FirstBorder(out COneCalendar.POSITION pos, out long t, out bool rest);
        Assert.Equal((0L, false), (t, rest));
        var borders = new List<(DateTime, bool)>();
        while (cal.NextBorder(ref pos, out t, out rest))
            borders.Add((new DateTime(t), rest));
        // Each of the 261 weekdays gives four borders, at 08:00, 12:00, 13:00 and 17:00. Add the
        // rest starting on 1 January and the work starting in 2028, and the total is 1046. Rests
        // that touch across midnight and the weekend give no border, so Friday 17:00 is followed
        // by Monday 08:00.
        Assert.Equal(4 * 261 + 2, borders.Count);
        Assert.Equal(new[] { (D(1, 1), true), (D(1, 1, 8), false), (D(1, 1, 12), true), (D(1, 1, 13), false),
            (D(1, 1, 17), true), (D(1, 4, 8), false) }, borders.Take(6));
        Assert.Equal(new[] { (D(12, 31, 17), true), (new DateTime(2028, 1, 1), false) }, borders.TakeLast(2));

        // A single day built by hand from minute ranges, with the flag true for rest; 1380 to 60
        // wraps past midnight into 23:00–24:00 and 00:00–01:00.
        var day = new C1DayPattern();
        day.Creation_AddRecord(1380, 60, true);   // across midnight
        day.Creation_AddRecord(30, 45, false);    // work wins over rest
        day.Creation_Complete();
        // The day's borders are read in minutes, and a last border at 1440 closes the day. Work is
        // 1440 minus the two rest hours, plus the 15 minutes of work inside them.
        day.FirstBorder(out int p, out t, out rest);
        var inDay = new List<(long, bool)> { (t / Min, rest) };
        while (day.NextBorder(ref p, out t, out rest))
            inDay.Add((t / Min, rest));
        Assert.Equal(new[] { (0L, true), (30L, false), (45L, true), (60L, false), (1380L, true), (1440L, true) }, inDay);
        Assert.Equal(1440 - 120 + 15, day.TotalWorkTicks / Min);
    }

    [Fact]
    public void RecordsRebuildTheSameCalendarAndCopiesStaySeparate()
    {
        var cal = Calendar.BuildCalendar(1, "Office", Office()).WorkPattern;
        // Rest until noon and work from 12:00 to 24:00, which gives 720 working minutes per day.
        var noon = new C1DayPattern();
        noon.Creation_AddRecord(0, 720, true);
        noon.Creation_Complete();
        // The pattern is set on the deep copy only, on days inside the span and on days before and
        // after it; the original still counts 2400 minutes.
        var copy = cal.DeepCopy();
        copy.SetDayPattern(D(1, 6), D(1, 7), noon, true);                                  // inside
        copy.SetDayPattern(new DateTime(2026, 12, 1), new DateTime(2026, 12, 3), noon, true); // before the first date
        copy.SetDayPattern(new DateTime(2028, 2, 1), new DateTime(2028, 2, 1), noon, true);   // after the last date

        Assert.Equal(2400, cal.TimeMinusTime(D(1, 8, 17).Ticks, D(1, 4, 8).Ticks) / Min);
        // In the copy, Wednesday and Thursday take the noon pattern, 720 minutes each, in place of
        // 480.
        Assert.Equal(480 + 480 + 720 + 720 + 480, copy.TimeMinusTime(D(1, 8, 17).Ticks, D(1, 4, 8).Ticks) / Min);
        // Before the span: 1–3 December 2026 at 720 each, then 4 and 5 December whole. After it:
        // 31 January at 1440, 1 February at 720 and 2 February at 1440.
        Assert.Equal(3 * 720 + 2 * 24 * 60, copy.TimeMinusTime(new DateTime(2026, 12, 6).Ticks, new DateTime(2026, 12, 1).Ticks) / Min);
        Assert.Equal(24 * 60 + 720 + 24 * 60, copy.TimeMinusTime(new DateTime(2028, 2, 3).Ticks, new DateTime(2028, 1, 31).Ticks) / Min);
        // 23:00 on 31 January plus 120 minutes takes 60 to midnight, skips the morning rest of 1
        // February and ends at 13:00.
        Assert.Equal(new DateTime(2028, 2, 1, 13, 0, 0).Ticks,
            copy.TimePlusDuration(new DateTime(2028, 1, 31, 23, 0, 0).Ticks, 120 * Min, false));

        // Each record is fed back as HH:mm text, with minute 1440 becoming 24:00. The rebuilt
        // calendar must give the same shared day patterns for 500 days from November 2026,
        // covering days before, inside and after the span.
        foreach (var original in new[] { cal, copy })
        {
            original.CreateRecords(out var records);
            var rebuilt = new COneCalendar();
            foreach (var r in records)
                rebuilt.Creation_AddRecord(r.dateFrom0000, r.dateUntil0000, $"{r.timeFrom_0To1439 / 60:00}:{r.timeFrom_0To1439 % 60:00}",
                    $"{r.timeTo_1To1440 / 60:00}:{r.timeTo_1To1440 % 60:00}", r.dayOfWeek_0SunTo6Sat_Minus1ForEveryday, true);
            rebuilt.Creation_Complete();
            long from = new DateTime(2026, 11, 1).Ticks;
            original.GetShared1DayPatterns(from, 500, out var want);
            rebuilt.GetShared1DayPatterns(from, 500, out var got);
            Assert.Equal(want, got);
        }
    }

    [Fact]
    public void WpnRowWithoutDefinitionThrows()
    {
        var cmd = NewDoc();
        // A row in A_WPN names calendar 5, for which no definition exists; reading Calendars takes
        // up the row and fails with KeyNotFoundException.
        cmd.Document.KZDataSet.Tables["A_WPN"].Rows.Add(5, Y0, Y0, "00:00", "24:00", "", "REST");
        Assert.Throws<KeyNotFoundException>(() => cmd.Document.Calendars);
    }

    [Fact]
    public void LoadingAnotherDocumentShowsItsCalendars()
    {
        using var dir = new ZalriTra.KzTools.Util.TemporaryDirectory();
        var empty = Path.Combine(dir.Path, "empty.kzd");
        var plan = NewDoc();
        plan.CreateActivityBar().S_WPN = null; // a bar with no work package number
        plan.SaveDocument(empty);
        var cmd = NewDoc();
        // Calendar 1 exists only in the open document. After LoadDocument of a file holding just
        // the default, Calendars shows key 0 alone, and the bar without a number does not stop the
        // load.
        cmd.Document.Calendars[1] = Calendar.BuildCalendar(1, "Office", Office());
        cmd.LoadDocument(empty);
        Assert.Equal(new[] { 0 }, cmd.Document.Calendars.Keys);
    }

    [Fact]
    public void MergeCopiesOnlyMissingListedAndUsedCalendars()
    {
        // A source document with calendars 0 to 5, where calendar n has one holiday on n + 1
        // February, so each copied calendar can be recognised.
        KZCommand Src()
        {
            var src = NewDoc();
            foreach (var n in new[] { 0, 1, 2, 3, 4, 5 })
                src.Document.Calendars[n] = Calendar.BuildCalendar(n, "src" + n, [Rest("", "", d0: D(2, n + 1), d1: D(2, n + 1))]);
            src.SaveCalendars();
            return src;
        }
        var source = Src().Document;
        using var dir = new ZalriTra.KzTools.Util.TemporaryDirectory();
        // Builds a destination that already owns calendar 2, named "mine", lets setUp add users of
        // calendars, merges, then saves and reopens. The keys of the open document must already
        // equal the keys read back from the file.
        Dictionary<int, Calendar> Merged(List<int> list, bool onlyUsed, Action<KZCommand> setUp = null)
        {
            var dst = NewDoc();
            dst.Document.Calendars[2] = Calendar.BuildCalendar(2, "mine", Office());
            dst.SaveCalendars();
            setUp?.Invoke(dst);
            KZCommand.DOCSMergeCalendar(dst.Document, source, list, onlyUsed);
            var shown = dst.Document.Calendars.Keys.Order().ToArray();
            var path = Path.Combine(dir.Path, Guid.NewGuid() + ".kzd");
            dst.SaveDocument(path);
            var opened = KzCommandExtensions.LoadDocumentFrom(path).Document.Calendars;
            Assert.Equal(opened.Keys.Order(), shown);   // the open document shows them at once
            return opened;
        }

        // With no list and every calendar allowed, only missing numbers are copied: 0 and 2 keep
        // the destination's Default and mine, while 1, 3, 4 and 5 come from the source.
        var all = Merged(null, false);
        Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, all.Keys.Order());
        Assert.Equal(("Default", "mine"), (all[0].Name, all[2].Name));
        Assert.False(all[0].IsHoliday(D(2, 1)));
        Assert.Equal(2400, all[2].CalcWorkTime(D(1, 4, 8), D(1, 8, 17)));
        // Source calendar 3 has its only holiday on 4 February.
        Assert.True(all[3].IsHoliday(D(2, 4)) && !all[3].IsHoliday(D(2, 3)));

        // A list limits the copy; 2 is listed but already present.
        Assert.Equal(new[] { 0, 2, 4 }, Merged([2, 4], false).Keys.Order());
        // Only calendars in use are copied: the bars use 1 and 2, the link 3 and resource R1 5.
        // Calendar 4 is unused, and a bar without a number adds nothing.
        var used = Merged(null, true, dst =>
        {
            var a = dst.CreateActivityBar();
            a.WorkPattern = 1;
            var b = dst.CreateActivityBar();
            b.WorkPattern = 2;
            dst.CreateConstraint(a, b).WorkPattern = 3;
            dst.CreateActivityBar().S_WPN = null;
            dst.InsertNewResourceMaster("R1", "res")["WPNR"] = 5;
        });
        Assert.Equal(new[] { 0, 1, 2, 3, 5 }, used.Keys.Order());
        // Both limits apply together: of 2, 3 and 4, only 3 is both used and missing.
        Assert.Equal(new[] { 0, 2, 3 }, Merged([2, 3, 4], true, dst => dst.CreateActivityBar().WorkPattern = 3).Keys.Order());
    }
}
