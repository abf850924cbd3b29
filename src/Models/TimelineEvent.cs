using System.Runtime.CompilerServices;

namespace OutfitManager.Models
{
    /// <summary>
    /// Wrapper class for events positioned on the timeline
    /// </summary>
    public class TimelineEvent
    {
        public Event Event { get; set; }
        public double TopPosition { get; set; } // Position from top in pixels
        public double EventHeight { get; set; } // Height of the event block in pixels
        
        // Convenience properties that delegate to the wrapped Event
        public string Name => Event.Name;
        public string EventTypeIcon => Event.EventTypeIcon;
        public EventType EventType => Event.EventType;
        public Guid? AssignedOutfitId => Event.AssignedOutfitId;
        /// <summary>
        /// Pass-throughs are read once and raise no change notifications, so bound values do not
        /// update if the wrapped event changes.
        /// </summary>
        public string? FormattedTimeRange => Event.FormattedTimeRange;
        
        public TimelineEvent(Event evt, double topPosition, double eventHeight)
        {
            Event = evt;
            TopPosition = topPosition;
            EventHeight = eventHeight;
        }
    }
}
