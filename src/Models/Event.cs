/*
 * Defines a calendar event that can be bound to a UI and serialized to JSON under explicit
 * camelCase property names. Every persisted setter stores its value and raises PropertyChanged.
 * Setters that feed a computed display property (EventTypeIcon, EventTypeColor, the formatted
 * times) also raise notifications for those properties so bound views refresh. The formatted time
 * properties check the Use12HourClock flag from loaded settings on every read and fall back to
 * 24-hour text when loading fails. JsonIgnore members (formatted times, icon, colour,
 * IsRecurringInstance, IsVirtual) are derived or in-memory only and are never written to JSON.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;
using System.Runtime.CompilerServices;
using OutfitManager.Services;

namespace OutfitManager.Models
{
    public class Event : INotifyPropertyChanged
    {
        private Guid _id;
        private string _name = string.Empty;
        private DateTime _eventDate;
        private EventType _eventType;
        private string _notes = string.Empty;
        private string _location = string.Empty;
        private Guid? _assignedOutfitId;
        private TimeSpan? _startTime;
        private TimeSpan? _endTime;
        /// <summary>
        /// Defaults to true, so FormattedTimeRange returns null for a new event until IsAllDay is
        /// set to false and a StartTime is given.
        /// </summary>
        private bool _isAllDay = true;
        private Guid? _assignedRoomId;
        private bool _isRecurring;
        private RecurrenceType? _recurrenceType;
        /// <summary>
        /// Starts at 1 rather than the int default of 0; the setter accepts any value without range
        /// checks.
        /// </summary>
        private int _recurrenceInterval = 1;
        private bool _isTemplate;
        private Guid? _parentRecurringEventId;

        /// <summary>
        /// Gives each new event a fresh Guid and today's date at midnight; deserialization replaces
        /// both through the Id and EventDate setters when the JSON holds them.
        /// </summary>
        public Event()
        {
            _id = Guid.NewGuid();
            _eventDate = DateTime.Today;
        }

        [JsonPropertyName("id")]
        public Guid Id 
        { 
            get => _id; 
            set 
            { 
                _id = value; 
                OnPropertyChanged();
            } 
        }

        [JsonPropertyName("name")]
        public string Name 
        { 
            get => _name; 
            set 
            { 
                _name = value; 
                OnPropertyChanged(); 
            } 
        }

        [JsonPropertyName("eventDate")]
        public DateTime EventDate 
        { 
            get => _eventDate; 
            set 
            { 
                _eventDate = value; 
                OnPropertyChanged(); 
            } 
        }

        /// <summary>
        /// Besides its own notification, raises EventTypeIcon and EventTypeColor because both are
        /// switch expressions over this value and have no setters of their own.
        /// </summary>
        [JsonPropertyName("eventType")]
        public EventType EventType 
        { 
            get => _eventType; 
            set 
            { 
                _eventType = value; 
                OnPropertyChanged(); 
                OnPropertyChanged(nameof(EventTypeIcon));
                OnPropertyChanged(nameof(EventTypeColor));
            } 
        }

        [JsonPropertyName("assignedOutfitId")]
        public Guid? AssignedOutfitId
        {
            get => _assignedOutfitId;
            set { _assignedOutfitId = value; OnPropertyChanged(); }
        }

        [JsonPropertyName("assignedRoomId")]
        public Guid? AssignedRoomId
        {
            get => _assignedRoomId;
            set { _assignedRoomId = value; OnPropertyChanged(nameof(AssignedRoomId)); }
        }

        [JsonPropertyName("isRecurring")]
        public bool IsRecurring
        {
            get => _isRecurring;
            set { _isRecurring = value; OnPropertyChanged(nameof(IsRecurring)); }
        }

        [JsonPropertyName("recurrenceType")]
        public RecurrenceType? RecurrenceType
        {
            get => _recurrenceType;
            set { _recurrenceType = value; OnPropertyChanged(nameof(RecurrenceType)); }
        }

        [JsonPropertyName("recurrenceInterval")]
        public int RecurrenceInterval
        {
            get => _recurrenceInterval;
            set { _recurrenceInterval = value; OnPropertyChanged(nameof(RecurrenceInterval)); }
        }

        [JsonPropertyName("isTemplate")]
        public bool IsTemplate 
        { 
            get => _isTemplate; 
            set 
            { 
                _isTemplate = value; 
                OnPropertyChanged(); 
            } 
        }

        [JsonPropertyName("parentRecurringEventId")]
        public Guid? ParentRecurringEventId 
        { 
            get => _parentRecurringEventId; 
            set { _parentRecurringEventId = value; OnPropertyChanged(nameof(ParentRecurringEventId)); } 
        }


        /// <summary>
        /// Derived only from ParentRecurringEventId (true when it holds a value); it is not written
        /// to JSON and is marked NotMapped for the schema.
        /// </summary>
        [JsonIgnore]
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public bool IsRecurringInstance
        {
            get => ParentRecurringEventId.HasValue;
        }


        /// <summary>
        /// Plain auto-property with no change notification; like IsRecurringInstance it is excluded
        /// from JSON and marked NotMapped, so it lives only in memory.
        /// </summary>
        [JsonIgnore]
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public bool IsVirtual { get; set; }

        [JsonPropertyName("notes")]
        public string Notes 
        { 
            get => _notes; 
            set 
            { 
                _notes = value; 
                OnPropertyChanged(); 
            } 
        }

        [JsonPropertyName("location")]
        public string Location 
        { 
            get => _location; 
            set 
            { 
                _location = value; 
                OnPropertyChanged(); 
            } 
        }

        /// <summary>
        /// Raises FormattedStartTime and FormattedTimeRange as well, since both are computed from
        /// this value.
        /// </summary>
        [JsonPropertyName("startTime")]
        public TimeSpan? StartTime
        {
            get => _startTime;
            set 
            { 
                _startTime = value; 
                OnPropertyChanged();
                OnPropertyChanged(nameof(FormattedStartTime));
                OnPropertyChanged(nameof(FormattedTimeRange));
            }
        }

        [JsonPropertyName("endTime")]
        public TimeSpan? EndTime
        {
            get => _endTime;
            set 
            { 
                _endTime = value; 
                OnPropertyChanged();
                OnPropertyChanged(nameof(FormattedEndTime));
                OnPropertyChanged(nameof(FormattedTimeRange));
            }
        }

        /// <summary>
        /// Raises FormattedTimeRange because that property returns null whenever IsAllDay is true.
        /// </summary>
        [JsonPropertyName("isAllDay")]
        public bool IsAllDay 
        { 
            get => _isAllDay; 
            set 
            { 
                _isAllDay = value; 
                OnPropertyChanged(); 
                OnPropertyChanged(nameof(FormattedTimeRange));
            } 
        }

        /// <summary>
        /// Formatted time for display (e.g., "8:30 AM" or "20:30")
        /// </summary>
        [JsonIgnore]
        public string? FormattedStartTime
        {
            // Returns null when there is no start time. Otherwise it loads settings each time it
            // is read and, with Use12HourClock on, formats via a DateTime on today's date, e.g.
            // 20:30 gives "8:30 PM". The en-US culture fixes the AM/PM designator regardless of
            // machine culture.
            get
            {
                // The 24-hour result uses TimeSpan's hh custom specifier, which is the hours
                // component only, e.g. 8:30 gives "08:30". A whole-days part of the TimeSpan does
                // not appear in the text.
                if (!StartTime.HasValue) return null;
                
                try
                {
                    // Any exception from creating the service or loading settings is swallowed by
                    // the empty catch, and execution falls through to the 24-hour return.
                    var settingsService = new OutfitManager.Services.SettingsService();
                    var settings = settingsService.LoadSettings();
                    
                    if (settings.Use12HourClock)
                    {
                        var dateTime = DateTime.Today.Add(StartTime.Value);
                        return dateTime.ToString("h:mm tt", System.Globalization.CultureInfo.GetCultureInfo("en-US"));
                    }
                }
                catch
                {
                    // Fallback to 24-hour format if settings can't be loaded
                }
                
                // 24-hour format (default or fallback)
                return StartTime.Value.ToString(@"hh\:mm");
            }
        }

        /// <summary>
        /// Formatted end time for display (e.g., "9:30 AM" or "21:30")
        /// </summary>
        [JsonIgnore]
        public string? FormattedEndTime
        {
            // Mirrors FormattedStartTime for EndTime: null when unset, "h:mm tt" in en-US when the
            // 12-hour flag is on, otherwise hh\:mm such as "21:30", including the same fallback
            // when settings fail to load.
            get
            {
                if (!EndTime.HasValue) return null;
                
                try
                {
                    var settingsService = new OutfitManager.Services.SettingsService();
                    var settings = settingsService.LoadSettings();
                    
                    if (settings.Use12HourClock)
                    {
                        var dateTime = DateTime.Today.Add(EndTime.Value);
                        return dateTime.ToString("h:mm tt", System.Globalization.CultureInfo.GetCultureInfo("en-US"));
                    }
                }
                catch
                {
                    // Fallback to 24-hour format if settings can't be loaded
                }
                
                // 24-hour format (default or fallback)
                return EndTime.Value.ToString(@"hh\:mm");
            }
        }

        /// <summary>
        /// Combined time range for display (e.g., "8:30 AM - 9:30 AM")
        /// </summary>
        [JsonIgnore]
        public string? FormattedTimeRange
        {
            get
            {
                // Yields text only for timed events with a start. With start 8:30 and end 9:30 on
                // a 12-hour clock this gives "8:30 AM - 9:30 AM"; with no end it is just the start
                // text. Each part reads settings again through the two properties above.
                if (IsAllDay || !StartTime.HasValue) return null;
                
                if (EndTime.HasValue)
                {
                    return $"{FormattedStartTime} - {FormattedEndTime}";
                }
                
                return FormattedStartTime;
            }
        }

        /// <summary>
        /// Maps the eight listed event types to an emoji; any other value, including ones added to
        /// EventType later, gets the calendar emoji.
        /// </summary>
        [JsonIgnore]
        public string EventTypeIcon => EventType switch
        {
            EventType.Party => "🎉",
            EventType.Date => "💕",
            EventType.BeachDay => "🏖️",
            EventType.ClubNight => "🎵",
            EventType.Casual => "👕",
            EventType.Formal => "👔",
            EventType.Shopping => "🛍️",
            EventType.Photoshoot => "📸",
            _ => "📅"
        };

        /// <summary>
        /// Hex colour string per event type, with the grey "#6b7280" as the fallback for any
        /// unlisted value.
        /// </summary>
        [JsonIgnore]
        public string EventTypeColor => EventType switch
        {
            EventType.Party => "#ec4899",
            EventType.Date => "#ef4444",
            EventType.BeachDay => "#06b6d4",
            EventType.ClubNight => "#8b5cf6",
            EventType.Casual => "#10b981",
            EventType.Formal => "#f59e0b",
            EventType.Shopping => "#f97316",
            EventType.Photoshoot => "#6366f1",
            _ => "#6b7280"
        };

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name when no argument is passed, so the
        /// setters that pass nameof(...) of themselves produce the same event as those that pass
        /// nothing.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
