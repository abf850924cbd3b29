/*
 * Describes one room entry in the same shape as Outfit: JSON-named persisted properties with
 * PropertyChanged notifications, plus a SuggestedFilename built from category, name and tags that
 * ends in ".world". Name, Category and Tags raise SuggestedFilename when changed. Both the
 * filename builder and the notification helper catch exceptions instead of letting them propagate.
 */
using System.ComponentModel;
using System.IO;
using System.Text.Json.Serialization;
using System.Runtime.CompilerServices;
using System.Windows;
using System.ComponentModel.DataAnnotations;

namespace OutfitManager.Models
{
    public class Room : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        public Room()
        {
            // A fresh Guid per instance, replaced through the Id setter on deserialization.
            _id = Guid.NewGuid();
        }

        [JsonPropertyName("id")][Key]
        public Guid Id { get => _id; set { _id = value; OnPropertyChanged(); } }
        private Guid _id;

        [JsonPropertyName("name")][Required]
        public string Name { get => _name; set { _name = value; OnPropertyChanged(); OnPropertyChanged(nameof(SuggestedFilename)); } }
        private string _name = string.Empty;

        [JsonPropertyName("category")]
        public RoomCategory Category { get => _category; set { _category = value; OnPropertyChanged(); OnPropertyChanged(nameof(SuggestedFilename)); } }
        /// <summary>
        /// No initializer, so Category starts at the enum's zero value.
        /// </summary>
        private RoomCategory _category;

        [JsonPropertyName("tags")]
        public string Tags { get => _tags; set { _tags = value; OnPropertyChanged(); OnPropertyChanged(nameof(SuggestedFilename)); } }
        private string _tags = string.Empty;

        [JsonPropertyName("screenshotBase64")]
        public string ScreenshotBase64 { get => _screenshotBase64; set { _screenshotBase64 = value; OnPropertyChanged(); } }
        private string _screenshotBase64 = string.Empty;

        [JsonPropertyName("isFavorite")]
        public bool IsFavorite { get => _isFavorite; set { _isFavorite = value; OnPropertyChanged(); } }
        private bool _isFavorite;

        [JsonPropertyName("worldFilePath")][Required]
        public string WorldFilePath { get => _worldFilePath; set { _worldFilePath = value ?? string.Empty; OnPropertyChanged(); } }
        private string _worldFilePath = string.Empty;

        [JsonPropertyName("dateAdded")]
        public DateTime DateAdded { get => _dateAdded; set { _dateAdded = value; OnPropertyChanged(); } }
        private DateTime _dateAdded = DateTime.Now;

        [JsonIgnore]
        public string SuggestedFilename
        {
            get
            {
                // Null name and tags are treated as empty, so "Café, Night" as tags with Category
                // X and Name "Loft" yields "X_Loft_Café__Night.world". Any exception inside the
                // block returns the fixed name "unnamed_room.world" instead.
                try
                {
                    var safeName = _name ?? string.Empty;
                    var sanitizedName = Path.GetInvalidFileNameChars().Aggregate(safeName, (current, c) => current.Replace(c, '_'));
                    var safeTags = _tags ?? string.Empty;
                    var sanitizedTags = string.IsNullOrEmpty(safeTags) ? "" : Path.GetInvalidFileNameChars().Aggregate(safeTags.Replace(",", "_").Replace(" ", "_"), (current, c) => current.Replace(c, '_'));
                    var baseName = $"{_category}_{sanitizedName}";
                    if (!string.IsNullOrEmpty(sanitizedTags)) baseName += $"_{sanitizedTags}";
                    return $"{baseName}.world";
                }
                catch (Exception)
                {
                    return "unnamed_room.world";
                }
            }
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            // An exception thrown by a subscriber is swallowed here, so a setter never fails
            // because of a handler. Handlers later in the invocation list are not called once one
            // throws.
            try
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
            catch (Exception)
            {
                // Suppress property-notification exceptions
            }
        }
    }
}
