/*
 * Holds one outfit entry that binds to the UI and serializes to JSON under explicit camelCase
 * names. Setters store the value and raise PropertyChanged; Name, Category and Tags also notify
 * SuggestedFilename, which builds a ".avatar" file name from those three. Tags are persisted as a
 * single string and handled as Tag objects through TagManager: GetTagsList parses it, SetTagsList
 * writes it back, and AddTag, RemoveTag and HasTag work on the parsed list with case-insensitive
 * name matching. IsSelected is UI state excluded from JSON.
 */
using System.ComponentModel;
using System.IO;
using System.Text.Json.Serialization;
using System.Runtime.CompilerServices;
using System.ComponentModel.DataAnnotations;
using OutfitManager.Services;

namespace OutfitManager.Models
{
    public class Outfit : INotifyPropertyChanged
    {
        private Guid _id;
        private string _name = string.Empty;
        private OutfitCategory _category = OutfitCategory.Casual;
        private Guid? _categoryId;
        /// <summary>
        /// Unlike the other string fields this has no initializer, so CategoryName is null until
        /// assigned or deserialized.
        /// </summary>
        private string _categoryName;
        private string _tags = string.Empty;
        private string _screenshotBase64 = string.Empty;
        private bool _isFavorite;
        private bool _isSelected;
        private string _avatarFilePath = string.Empty;
        private int _rating;
        /// <summary>
        /// Captured in local time when the object is created; deserialization overwrites it through
        /// the DateAdded setter when the JSON has a value.
        /// </summary>
        private DateTime _dateAdded = DateTime.Now;

        [JsonPropertyName("id")]
        [Key]
        public Guid Id 
        { 
            get => _id; 
            set { _id = value; OnPropertyChanged(); } 
        }

        [JsonPropertyName("name")]
        [Required]
        public string Name 
        { 
            get => _name; 
            set 
            { 
                _name = value; 
                OnPropertyChanged(); 
                // SuggestedFilename embeds the name, so views showing it are refreshed here;
                // Category and Tags do the same.
                OnPropertyChanged(nameof(SuggestedFilename));
            } 
        }

        [JsonPropertyName("category")]
        public OutfitCategory Category 
        { 
            get => _category; 
            set 
            { 
                _category = value; 
                OnPropertyChanged(); 
                OnPropertyChanged(nameof(SuggestedFilename));
            } 
        }

        [JsonPropertyName("categoryId")]
        public Guid? CategoryId 
        { 
            get => _categoryId; 
            set { _categoryId = value; OnPropertyChanged(); } 
        }

        [JsonPropertyName("categoryName")]
        public string CategoryName 
        { 
            get => _categoryName; 
            set { _categoryName = value; OnPropertyChanged(); } 
        }

        [JsonPropertyName("tags")]
        public string Tags 
        { 
            get => _tags; 
            set 
            { 
                _tags = value; 
                OnPropertyChanged(); 
                OnPropertyChanged(nameof(SuggestedFilename));
            } 
        }

        [JsonPropertyName("screenshotBase64")]
        public string ScreenshotBase64 
        { 
            get => _screenshotBase64; 
            set 
            { 
                _screenshotBase64 = value; 
                OnPropertyChanged();
            } 
        }

        [JsonPropertyName("isFavorite")]
        public bool IsFavorite 
        { 
            get => _isFavorite; 
            set { _isFavorite = value; OnPropertyChanged(); } 
        }

        [JsonPropertyName("avatarFilePath")]
        [Required]
        public string AvatarFilePath
        {
            get => _avatarFilePath;
            set { _avatarFilePath = value; OnPropertyChanged(); }
        }

        [JsonPropertyName("rating")]
        public int Rating
        {
            get => _rating;
            // Also raises RatingStars, which is computed from this value.
            set { _rating = value; OnPropertyChanged(); OnPropertyChanged(nameof(RatingStars)); }
        }

        [JsonPropertyName("dateAdded")]
        public DateTime DateAdded
        {
            get => _dateAdded;
            set { _dateAdded = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Only 1 to 5 map to filled stars; 0, negatives and anything above 5 all show five empty
        /// stars.
        /// </summary>
        [JsonIgnore]
        public string RatingStars => Rating switch
        {
            5 => "★★★★★",
            4 => "★★★★☆", 
            3 => "★★★☆☆",
            2 => "★★☆☆☆",
            1 => "★☆☆☆☆",
            _ => "☆☆☆☆☆"
        };

        [JsonIgnore]
        public string SuggestedFilename
        {
            get
            {
                // Folds every character from Path.GetInvalidFileNameChars over the name, replacing
                // each occurrence with '_', e.g. "Red/Blue" becomes "Red_Blue".
                var sanitizedName = Path.GetInvalidFileNameChars()
                    .Aggregate(_name, (current, c) => current.Replace(c, '_'));
                
                // Commas and spaces become '_' before the invalid-character pass, so "summer,
                // beach" turns into "summer__beach" (the comma and the following space each give
                // one underscore).
                var sanitizedTags = string.IsNullOrEmpty(_tags) ? "" : 
                    Path.GetInvalidFileNameChars()
                        .Aggregate(_tags.Replace(",", "_").Replace(" ", "_"), (current, c) => current.Replace(c, '_'));
                
                // The enum is formatted by its name. With Category Casual, Name "Red/Blue" and
                // Tags "summer, beach" the result is "Casual_Red_Blue_summer__beach.avatar"; empty
                // tags drop the trailing segment.
                var baseName = $"{_category}_{sanitizedName}";
                if (!string.IsNullOrEmpty(sanitizedTags))
                {
                    baseName += $"_{sanitizedTags}";
                }
                
                return $"{baseName}.avatar";
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Assigns a new Guid on construction; a deserialized Id replaces it through the setter.
        /// </summary>
        public Outfit()
        {
            _id = Guid.NewGuid();
        }

        // Tag management methods
        public List<Tag> GetTagsList()
        {
            // The Tags string is the only stored form; each call parses it afresh, so the returned
            // list is a new working copy that changes nothing until passed to SetTagsList.
            return TagManager.ParseTags(Tags);
        }

        public void SetTagsList(List<Tag> tags)
        {
            Tags = TagManager.TagsToString(tags);
        }

        /// <summary>
        /// Builds the candidate with the category TagManager assigns to that name. It appends and
        /// writes back only when no existing tag matches case-insensitively, so adding "Red" to a
        /// list holding "red" leaves Tags unchanged and raises no notification.
        /// </summary>
        public void AddTag(string tagName)
        {
            var tags = GetTagsList();
            var newTag = new Tag(tagName, TagManager.GetTagCategory(tagName));
            if (!tags.Any(t => t.Name.Equals(newTag.Name, StringComparison.OrdinalIgnoreCase)))
            {
                tags.Add(newTag);
                SetTagsList(tags);
            }
        }

        public void RemoveTag(string tagName)
        {
            var tags = GetTagsList();
            // Removes every case-insensitive match, then always writes the list back through the
            // Tags setter. Notifications for Tags and SuggestedFilename therefore fire even when
            // nothing was removed.
            tags.RemoveAll(t => t.Name.Equals(tagName, StringComparison.OrdinalIgnoreCase));
            SetTagsList(tags);
        }

        public bool HasTag(string tagName)
        {
            return GetTagsList().Any(t => t.Name.Equals(tagName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Selection state for the UI; JsonIgnore keeps it out of saved data.
        /// </summary>
        [JsonIgnore]
        public bool IsSelected
        {
            get => _isSelected;
            set { _isSelected = value; OnPropertyChanged(); }
        }
    }
}
