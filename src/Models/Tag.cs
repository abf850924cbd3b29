/*
 * Represents one tag with a name and a category; Color and Icon are derived from the category.
 * Category changes also raise Color and Icon notifications. Equality and hashing use only the
 * name, compared case-insensitively, so collections and LINQ operations treat "Red" and "red" as
 * the same tag whatever their categories.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;

namespace OutfitManager.Models
{
    public class Tag : INotifyPropertyChanged
    {
        private string _name = string.Empty;
        private TagCategory _category = TagCategory.Custom;

        public string Name 
        { 
            get => _name; 
            set 
            { 
                _name = value; 
                OnPropertyChanged(); 
            } 
        }

        public TagCategory Category 
        { 
            get => _category; 
            set 
            { 
                _category = value; 
                OnPropertyChanged();
                OnPropertyChanged(nameof(Color));
                OnPropertyChanged(nameof(Icon));
            } 
        }

        /// <summary>
        /// Hex colour per category; the grey fallback covers values outside the four listed.
        /// </summary>
        public string Color => Category switch
        {
            TagCategory.Color => "#ec4899",
            TagCategory.Style => "#8b5cf6",
            TagCategory.Occasion => "#06b6d4",
            TagCategory.Custom => "#10b981",
            _ => "#6b7280"
        };

        public string Icon => Category switch
        {
            TagCategory.Color => "🎨",
            TagCategory.Style => "✨",
            TagCategory.Occasion => "🎉",
            TagCategory.Custom => "🏷️",
            _ => "🏷️"
        };

        public Tag() { }

        /// <summary>
        /// Assigns through the setters, so notifications are raised during construction; the
        /// category defaults to Custom when omitted.
        /// </summary>
        public Tag(string name, TagCategory category = TagCategory.Custom)
        {
            Name = name;
            Category = category;
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Only the name counts and case is ignored: Tag("Red", Color) equals Tag("red", Custom).
        /// Any non-Tag argument, including null, gives false.
        /// </summary>
        public override bool Equals(object? obj)
        {
            if (obj is Tag other)
            {
                return Name.Equals(other.Name, StringComparison.OrdinalIgnoreCase);
            }
            return false;
        }

        /// <summary>
        /// Hashes with the same case-insensitive comparison as Equals, so equal tags land in the
        /// same hash bucket in sets and dictionaries.
        /// </summary>
        public override int GetHashCode()
        {
            return Name.GetHashCode(StringComparison.OrdinalIgnoreCase);
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
