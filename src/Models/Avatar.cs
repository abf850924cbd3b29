/*
 * A change-notifying avatar model that is serialized to JSON under camel-case names, with Id
 * marked as the key and Name as required. Every setter stores the value and then raises
 * PropertyChanged with the caller's property name. The Outfits setter and the three path setters
 * turn null into an empty collection or an empty string, so code reading those four never gets
 * null.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;

namespace OutfitManager.Models
{
    /// <summary>
    /// A game avatar with its own outfits, folders and gender-driven theme.
    /// </summary>
    public class Avatar : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Each new avatar gets a fresh Guid, which a later assignment to Id replaces.
        /// </summary>
        public Avatar()
        {
            _id = Guid.NewGuid();
        }

        [JsonPropertyName("id")][Key]
        public Guid Id { get => _id; set { _id = value; OnPropertyChanged(); } }
        private Guid _id;

        [JsonPropertyName("name")][Required]
        public string Name { get => _name; set { _name = value; OnPropertyChanged(); } }
        private string _name = string.Empty;

        [JsonPropertyName("color")]
        public string Color { get => _color; set { _color = value; OnPropertyChanged(); } }
        /// <summary>
        /// The colour a new avatar starts with, kept as a hex colour string.
        /// </summary>
        private string _color = "#FF6B9D";

        [JsonPropertyName("gender")]
        public Gender Gender { get => _gender; set { _gender = value; OnPropertyChanged(); } }
        private Gender _gender;

        /// <summary>
        /// Replacing the whole collection raises one PropertyChanged. Items added to or removed
        /// from it are reported by the ObservableCollection itself.
        /// </summary>
        [JsonPropertyName("outfits")]
        public ObservableCollection<Outfit> Outfits { get => _outfits; set { _outfits = value ?? new ObservableCollection<Outfit>(); OnPropertyChanged(); } }
        private ObservableCollection<Outfit> _outfits = new ObservableCollection<Outfit>();

        [JsonPropertyName("outfitFolderPath")]
        public string OutfitFolderPath { get => _outfitFolderPath; set { _outfitFolderPath = value ?? string.Empty; OnPropertyChanged(); } }
        private string _outfitFolderPath = string.Empty;

        [JsonPropertyName("avatarImagePath")]
        public string AvatarImagePath { get => _avatarImagePath; set { _avatarImagePath = value ?? string.Empty; OnPropertyChanged(); } }
        private string _avatarImagePath = string.Empty;

        [JsonPropertyName("avatarFilePath")]
        public string AvatarFilePath { get => _avatarFilePath; set { _avatarFilePath = value ?? string.Empty; OnPropertyChanged(); } }
        private string _avatarFilePath = string.Empty;

        /// <summary>
        /// CallerMemberName fills in the name of the calling property, so the setters call this
        /// without arguments.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
