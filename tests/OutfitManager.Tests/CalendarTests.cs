/*
 * One long test runs CalendarViewModel through month, week and day views over two events: a timed
 * one-off and a weekly recurring template. It checks that every grid row starts on a Sunday. It
 * checks that the template repeats on each matching day the grid shows, including days from the
 * next month, but never before its start. It checks how navigation and view-mode changes rebuild
 * Weeks, TimedEvents and AllDayEvents.
 */
using System.Collections.ObjectModel;
using OutfitManager.Models;
using OutfitManager.ViewModels;
using Xunit;

namespace OutfitManager.Tests;

public class CalendarTests
{
    [Fact]
    public void Calendar_LaysOutTheMonthFromSunday_PlacesEvents_AndNavigates()
    {
        var dentist = new Event { Name = "Dentist", EventDate = new DateTime(2025, 3, 10), StartTime = new TimeSpan(10, 0, 0), EndTime = new TimeSpan(11, 30, 0), IsAllDay = false };
        var yoga = new Event { Name = "Yoga", EventDate = new DateTime(2025, 3, 4), IsRecurring = true, IsTemplate = true, RecurrenceType = RecurrenceType.Weekly };
        // In month view only the month of CurrentMonth matters; the week and day views later
        // depend on the day as well.
        var vm = new CalendarViewModel { CurrentMonth = new DateTime(2025, 3, 15) };
        vm.UpdateEvents(new ObservableCollection<Event> { dentist, yoga });

        CalendarDay Day(int month, int day) => vm.Weeks.SelectMany(w => w.Days).First(d => d.Date == new DateTime(2025, month, day));
        string Names(CalendarDay day) => string.Join(",", day.Events.Select(e => e.Name));

        // March 2025 starts on a Saturday.
        Assert.Equal(6, vm.Weeks.Count);
        Assert.All(vm.Weeks, w => Assert.Equal(DayOfWeek.Sunday, w.Days[0].Date.DayOfWeek));
        // The grid starts on the Sunday six days before the Saturday the 1st. Six leading days
        // plus 31 days make 37 cells, which round up to 6 rows of 7.
        Assert.Equal(new DateTime(2025, 2, 23), vm.Weeks[0].Days[0].Date);
        Assert.Equal((false, true, true, false), (Day(2, 28).IsCurrentMonth, Day(3, 1).IsCurrentMonth, Day(3, 31).IsCurrentMonth, Day(4, 1).IsCurrentMonth));
        Assert.Same(dentist, Assert.Single(Day(3, 10).Events));
        // The weekly template from the 4th repeats every 7 days, up to the 1st of the next month
        // in the last row.
        foreach (var (month, day) in new[] { (3, 4), (3, 11), (3, 18), (3, 25), (4, 1) })
            Assert.Equal("Yoga", Names(Day(month, day)));
        // Six occurrences in all: the dentist plus five yoga days, with the template's own date
        // counted only once.
        Assert.Equal(6, vm.Weeks.SelectMany(w => w.Days).Sum(d => d.Events.Count));

        vm.NextMonth(); // April 2025 starts on a Tuesday
        // The first day of the next month is a Tuesday, so the grid begins two days earlier, on
        // the last Sunday of March.
        Assert.Equal(new DateTime(2025, 3, 30), vm.Weeks[0].Days[0].Date);
        Assert.Equal("Yoga", Names(Day(4, 29)));
        vm.PreviousMonth();
        vm.PreviousMonth(); // February 2025 starts on a Saturday; the series starts on 4 March
        Assert.Equal(new DateTime(2025, 1, 26), vm.Weeks[0].Days[0].Date);
        // Before the series start date no occurrence appears, even on a day of the same weekday.
        Assert.Empty(Day(2, 25).Events);
        // Days from a neighbouring month still show their events; only IsCurrentMonth marks them
        // as outside the month.
        Assert.Equal(("Yoga", false), (Names(Day(3, 4)), Day(3, 4).IsCurrentMonth));

        vm.CurrentMonth = new DateTime(2025, 3, 12);
        vm.ViewMode = CalendarViewMode.Week;
        var week = Assert.Single(vm.Weeks);
        // Week view builds a single row from the Sunday on or before CurrentMonth; the 12th is a
        // Wednesday, so the row starts on the 9th.
        Assert.Equal(new DateTime(2025, 3, 9), week.Days[0].Date);
        // Days[1] is Monday the 10th with the dentist, and Days[2] is Tuesday the 11th with a yoga
        // occurrence.
        Assert.Equal(("Dentist", "Yoga"), (Names(week.Days[1]), Names(week.Days[2])));
        vm.NextWeek();
        Assert.Equal(new DateTime(2025, 3, 16), Assert.Single(vm.Weeks).Days[0].Date);
        Assert.Equal("Yoga", Names(vm.Weeks[0].Days[2]));

        vm.CurrentMonth = new DateTime(2025, 3, 10);
        vm.ViewMode = CalendarViewMode.Day;
        var timed = Assert.Single(vm.TimedEvents);
        // TopPosition is 600 for a 10:00 start (10 × 60 minutes), and EventHeight is 90 for the 90
        // minutes until 11:30.
        Assert.Equal(("Dentist", 600.0, 90.0), (timed.Name, timed.TopPosition, timed.EventHeight));
        Assert.Empty(vm.AllDayEvents);
        vm.NextDay();
        // The next day is a yoga Tuesday; with no StartTime, its occurrence goes to AllDayEvents
        // and not to TimedEvents.
        Assert.Equal("Yoga", Assert.Single(vm.AllDayEvents).Name);
        Assert.Empty(vm.TimedEvents);
    }
}
