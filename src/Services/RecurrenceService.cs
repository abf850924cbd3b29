using System;
using System.Collections.Generic;
using System.Linq;
using OutfitManager.Models;

namespace OutfitManager.Services
{
    /// <summary>
    /// Service for handling recurring event logic - virtual instance generation and management
    /// </summary>
    public class RecurrenceService
    {
        /// <summary>
        /// Generates virtual instances for recurring events within a date range
        /// </summary>
        public List<Event> GenerateEventsForRange(List<Event> allDbEvents, DateTime startDate, DateTime endDate)
        {
            // The result holds plain events in range plus, for each recurring template, one event
            // per occurrence date; templates themselves are never returned.
            var result = new List<Event>();
            
            // Get recurring templates
            var templates = allDbEvents.Where(e => e.IsTemplate).ToList();
            
            // Get all instances (both saved and virtual)
            var allInstances = allDbEvents.Where(e => !e.IsTemplate).ToList();
            
            // Add non-recurring events that fall in range
            result.AddRange(allInstances.Where(e => !e.IsRecurringInstance)
                .Where(e => e.EventDate.Date >= startDate.Date && e.EventDate.Date <= endDate.Date));
            
            // Generate virtual instances for each template
            foreach (var template in templates)
            {
                // A template that is not marked recurring or has no recurrence type yields no
                // occurrences and is skipped.
                if (!template.IsRecurring) continue;
                if (!template.RecurrenceType.HasValue) continue;
                
                // Get all saved instances of this recurrence (may include exceptions)
                var savedInstances = allInstances
                    .Where(e => e.ParentRecurringEventId == template.Id)
                    .ToList();
                
                // Generate potential occurrence dates
                var occurrenceDates = GetOccurrenceDates(template, startDate, endDate);
                
                // A saved instance on an occurrence date replaces the virtual one, so edits made
                // to a single occurrence survive regeneration.
                foreach (var date in occurrenceDates)
                {
                    // Check if this date has a saved exception
                    var savedInstance = savedInstances.FirstOrDefault(e => e.EventDate.Date == date.Date);
                    
                    // Only the first saved instance per date is used; duplicates for the same date
                    // are dropped from the result.
                    if (savedInstance != null)
                    {
                        // Use the saved instance (it's an exception)
                        result.Add(savedInstance);
                    }
                    else
                    {
                        // Generate virtual instance
                        var virtualInstance = CreateVirtualInstance(template, date);
                        result.Add(virtualInstance);
                    }
                }
            }
            
            // Events without a start time sort as midnight, ahead of timed events on the same day.
            return result.OrderBy(e => e.EventDate).ThenBy(e => e.StartTime ?? TimeSpan.Zero).ToList();
        }

        /// <summary>
        /// Gets all potential occurrence dates for a recurring event within a date range
        /// </summary>
        private List<DateTime> GetOccurrenceDates(Event template, DateTime startDate, DateTime endDate)
        {
            var dates = new List<DateTime>();
            // Occurrences never start before the template's own date, even when the range begins
            // earlier.
            var currentDate = template.EventDate.Date;
            
            // Start from the later of the template date or range start
            if (currentDate < startDate.Date)
            {
                currentDate = GetNextOccurrence(template, startDate.Date);
            }
            
            // Generate all occurrences within the range
            while (currentDate <= endDate.Date)
            {
                dates.Add(currentDate);
                // Searching from the day after the current date guarantees progress; searching
                // from the same date would return it again and loop forever.
                currentDate = GetNextOccurrence(template, currentDate.AddDays(1));
            }
            
            return dates;
        }

        /// <summary>
        /// Gets the next occurrence date on or after the given date
        /// </summary>
        private DateTime GetNextOccurrence(Event template, DateTime fromDate)
        {
            switch (template.RecurrenceType)
            {
                case RecurrenceType.Daily:
                    return fromDate;
                    
                case RecurrenceType.Weekly:
                    // Days forward to the template's weekday, 0 to 6. Adding 7 keeps the left
                    // operand non-negative before the modulo; for example template Monday (1) from
                    // Saturday (6) gives (1 - 6 + 7) % 7 = 2.
                    var daysUntilTarget = ((int)template.EventDate.DayOfWeek - (int)fromDate.DayOfWeek + 7) % 7;
                    return fromDate.AddDays(daysUntilTarget);
                    
                case RecurrenceType.BiWeekly:
                    // Calculate which bi-weekly cycle we're in
                    var weeksDiff = (int)Math.Floor((fromDate - template.EventDate.Date).TotalDays / 7);
                    // Rounds the week count down to an even number so the candidate lands on a
                    // week aligned with the template's fortnight; for example 5 weeks gives 4.
                    var biWeeklyStart = (weeksDiff / 2) * 2; // Start of the current bi-weekly cycle
                    var candidateDate = template.EventDate.Date.AddDays(biWeeklyStart * 7);
                    
                    // If the aligned date falls before fromDate, the next aligned date is exactly
                    // 14 days later.
                    return candidateDate >= fromDate.Date ? candidateDate : candidateDate.AddDays(14);
                    
                // Day of month is clamped to the month length, so a template on the 31st gives the
                // 30th in April and the 28th or 29th in February.
                case RecurrenceType.Monthly:
                    // Same day of month
                    var candidateMonthly = new DateTime(fromDate.Year, fromDate.Month, 
                        Math.Min(template.EventDate.Day, DateTime.DaysInMonth(fromDate.Year, fromDate.Month)));
                    
                    if (candidateMonthly < fromDate.Date)
                    {
                        // Re-clamps after moving a month, because the target month may be shorter
                        // than the one before it.
                        candidateMonthly = candidateMonthly.AddMonths(1);
                        candidateMonthly = new DateTime(candidateMonthly.Year, candidateMonthly.Month,
                            Math.Min(template.EventDate.Day, DateTime.DaysInMonth(candidateMonthly.Year, candidateMonthly.Month)));
                    }
                    
                    return candidateMonthly;
                    
                // Unhandled recurrence types behave like daily.
                default:
                    return fromDate;
            }
        }

        /// <summary>
        /// Creates a virtual instance of a recurring event for a specific date
        /// </summary>
        private Event CreateVirtualInstance(Event template, DateTime date)
        {
            // Each call gives the virtual instance a fresh Id, so Ids are not stable between
            // calls; the link to the series is ParentRecurringEventId.
            return new Event
            {
                Id = Guid.NewGuid(), // Temporary ID for virtual instance
                Name = template.Name,
                EventType = template.EventType,
                EventDate = date,
                Location = template.Location,
                Notes = template.Notes,
                StartTime = template.StartTime,
                EndTime = template.EndTime,
                IsAllDay = template.IsAllDay,
                AssignedOutfitId = template.AssignedOutfitId,
                AssignedRoomId = template.AssignedRoomId,
                IsRecurring = false, // Instances are not recurring themselves
                IsTemplate = false, // Instances are not templates
                ParentRecurringEventId = template.Id,
                IsVirtual = true // Mark as virtual until saved
            };
        }

        /// <summary>
        /// Materializes a virtual instance by giving it a permanent ID
        /// </summary>
        public Event MaterializeInstance(Event virtualInstance)
        {
            // Already-saved events are returned unchanged, so calling this twice is harmless.
            if (!virtualInstance.IsVirtual)
                return virtualInstance;
            
            // Assign a permanent ID to the same instance
            // The passed object itself is changed, not a copy; any caller holding it sees the new
            // Id.
            virtualInstance.Id = Guid.NewGuid(); // New permanent ID
            virtualInstance.IsVirtual = false;
            
            return virtualInstance;
        }

        /// <summary>
        /// Converts a template to a normal event (removes recurrence)
        /// </summary>
        public void ConvertTemplateToNormalEvent(Event template)
        {
            template.IsRecurring = false;
            template.IsTemplate = false;
            template.RecurrenceType = null;
            // The interval is reset to 1 so that a later switch back to recurring does not inherit
            // the old interval.
            template.RecurrenceInterval = 1;
        }
    }
}
