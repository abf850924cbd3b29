/*
 * Tests how RecurrenceService turns recurring templates into dated occurrences within a range, and
 * how a materialized occurrence replaces the virtual one once stored. Template builds a recurring
 * template and DatesOf collects the dates of its occurrences. A reminder test checks that
 * NotificationScheduler reports a weekly occurrence once, using a set of reminders already sent.
 */
using OutfitManager.Models;
using OutfitManager.Services;
using Xunit;

namespace OutfitManager.Tests;

public class RecurrenceTests : TempDataTest
{
    private static Event Template(string name, DateTime first, RecurrenceType type) =>
        new() { Name = name, EventDate = first, IsRecurring = true, IsTemplate = true, RecurrenceType = type };

    /// <summary>
    /// Occurrences are linked to their template through ParentRecurringEventId; only the date part
    /// is kept so start times do not affect the comparison.
    /// </summary>
    private static List<DateTime> DatesOf(IEnumerable<Event> events, Event template) =>
        events.Where(e => e.ParentRecurringEventId == template.Id).Select(e => e.EventDate.Date).ToList();

    [Fact]
    public void WeeklyAndBiWeeklyTemplates_ExpandToTheirDates_AndAStoredInstanceReplacesItsOccurrence()
    {
        var weekly = Template("Yoga", new DateTime(2025, 3, 4), RecurrenceType.Weekly);     // a Tuesday
        var biWeekly = Template("Club", new DateTime(2025, 3, 7), RecurrenceType.BiWeekly); // a Friday
        var moved = new Event { Name = "Yoga (late)", EventDate = new DateTime(2025, 3, 18), StartTime = new TimeSpan(19, 0, 0), ParentRecurringEventId = weekly.Id };
        var plain = new Event { Name = "Dentist", EventDate = new DateTime(2025, 3, 20) };
        var outOfRange = new Event { Name = "Earlier", EventDate = new DateTime(2025, 3, 1) };

        // The range starts mid-series, as a later month view does.
        var events = new RecurrenceService().GenerateEventsForRange([weekly, biWeekly, moved, plain, outOfRange],
            new DateTime(2025, 3, 10), new DateTime(2025, 4, 10));

        // Weekly from Tue 4 Mar gives 4, 11, 18 and 25 Mar, then 1, 8 and 15 Apr; 4 Mar is before
        // the range start of 10 Mar and 15 Apr is after 10 Apr, leaving five dates.
        Assert.Equal([new(2025, 3, 11), new(2025, 3, 18), new(2025, 3, 25), new(2025, 4, 1), new(2025, 4, 8)], DatesOf(events, weekly));
        // Bi-weekly from Fri 7 Mar gives 7 and 21 Mar, then 4 and 18 Apr; only 21 Mar and 4 Apr
        // fall inside 10 Mar to 10 Apr.
        Assert.Equal([new(2025, 3, 21), new(2025, 4, 4)], DatesOf(events, biWeekly));
        // Only the stored instance may sit on 18 Mar; a virtual occurrence beside it would make
        // this Single fail.
        Assert.Same(moved, Assert.Single(events, e => e.EventDate == new DateTime(2025, 3, 18)));
        Assert.Contains(plain, events);
        Assert.DoesNotContain(outOfRange, events);
        Assert.DoesNotContain(events, e => e.IsTemplate);
        // Virtual occurrences carry the template's name and are flagged IsVirtual.
        Assert.All(events.Where(e => e.ParentRecurringEventId == weekly.Id && e != moved), e => Assert.Equal(("Yoga", true), (e.Name, e.IsVirtual)));
    }

    [Fact]
    public async Task MaterializedOccurrence_IsStoredAndReplacesTheVirtualOne()
    {
        var db = await StartDatabaseAsync();
        var weekly = Template("Yoga", new DateTime(2025, 3, 4), RecurrenceType.Weekly);
        await db.AddEventAsync(weekly);
        var service = new RecurrenceService();
        var range = (new DateTime(2025, 3, 1), new DateTime(2025, 3, 31));
        // For March, the weekly template gives 4, 11, 18 and 25 Mar.
        var occurrence = service.GenerateEventsForRange(await db.GetEventsAsync(), range.Item1, range.Item2)
            .Single(e => e.EventDate == new DateTime(2025, 3, 18));

        // As the event dialogs do before saving an edited occurrence.
        var stored = service.MaterializeInstance(occurrence);
        stored.Notes = "bring mat";
        await db.AddEventAsync(stored);

        Assert.False(stored.IsVirtual);
        var reloaded = await db.GetEventsAsync();
        // Two rows are expected: the template and the stored instance.
        Assert.Equal(2, reloaded.Count);
        var again = service.GenerateEventsForRange(reloaded, range.Item1, range.Item2);
        // Still four March dates: the stored instance takes the place of the 18 Mar occurrence
        // instead of adding a fifth.
        Assert.Equal(4, again.Count);
        var onThe18th = Assert.Single(again, e => e.EventDate == new DateTime(2025, 3, 18));
        Assert.Equal((stored.Id, weekly.Id, "bring mat", false), (onThe18th.Id, onThe18th.ParentRecurringEventId!.Value, onThe18th.Notes, onThe18th.IsVirtual));
    }

    [Fact]
    public void WeeklyEvent_IsRemindedOnALaterWeeksDate_Once()
    {
        var weekly = Template("Yoga", new DateTime(2025, 3, 4), RecurrenceType.Weekly);
        (weekly.IsAllDay, weekly.StartTime) = (false, new TimeSpan(19, 0, 0));
        var sent = new HashSet<(Guid, DateTime)>();
        // The occurrence starts at 19:00 on 18 Mar; 19:00 minus 18:32 is 28 minutes, inside the
        // 30-minute lead.
        var now = new DateTime(2025, 3, 18, 18, 32, 0); // the third week, 28 minutes before

        // The scheduler ticks each minute with a 30-minute lead time.
        var due = Assert.Single(NotificationScheduler.GetDueReminders([weekly], now, 30, sent));
        Assert.Equal((new DateTime(2025, 3, 18), TimeSpan.FromMinutes(28)), (due.Event.EventDate, due.TimeUntil));
        // One minute later 27 minutes remain, still inside the lead, so the empty result means the
        // first call must have recorded the reminder in sent.
        Assert.Empty(NotificationScheduler.GetDueReminders([weekly], now.AddMinutes(1), 30, sent));
    }
}
