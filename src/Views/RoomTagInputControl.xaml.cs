/*
 * Edits a list of Tag chips through typed text, autocomplete suggestions, quick-add buttons and
 * chip clicks, with itself as DataContext so its XAML binds to these properties, each of which
 * raises PropertyChanged. Typed text goes through InputText, whose setter splits off finished tags
 * at commas; Enter and the comma keys add what remains. TagManager supplies suggestions,
 * categories and conversion to and from a tag string, which a host reads and writes with
 * GetTagsString and SetTagsFromString. Every addition except SetTagsFromString goes through
 * AddTag, which refuses a name already present ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using OutfitManager.Models;
using OutfitManager.Services;
using System.Collections.ObjectModel;

namespace OutfitManager.Views
{
    /// <summary>
    /// User control for entering tags with autocomplete functionality
    /// </summary>
    public partial class RoomTagInputControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Changed in place by AddTag, RemoveTag and ClearTags, and replaced whole by
        /// SetTagsFromString.
        /// </summary>
        private ObservableCollection<Tag> _tags = new ObservableCollection<Tag>();
        private string _inputText = string.Empty;
        private ObservableCollection<Tag> _autocompleteSuggestions = new ObservableCollection<Tag>();
        private bool _isAutocompleteOpen = false;
        private bool _showQuickAddButtons = true;
        private ObservableCollection<string> _quickAddTags = new ObservableCollection<string>();

        public ObservableCollection<Tag> Tags
        {
            get => _tags;
            set
            {
                _tags = value;
                OnPropertyChanged(nameof(Tags));
            }
        }

        /// <summary>
        /// Each comma-terminated piece becomes a tag and only the last piece stays as input: "cozy,
        /// modern, lux" adds "cozy" and "modern" and leaves "lux"; "cozy," adds "cozy" and leaves
        /// an empty input. The second notification pushes the shortened text back to the binding.
        /// </summary>
        public string InputText
        {
            get => _inputText;
            set
            {
                _inputText = value;
                OnPropertyChanged(nameof(InputText));
                
                // Auto-add tag when comma is detected
                if (!string.IsNullOrEmpty(value) && value.Contains(','))
                {
                    var tags = value.Split(',');
                    // Process all but the last part (which is incomplete)
                    for (int i = 0; i < tags.Length - 1; i++)
                    {
                        var tagText = tags[i].Trim();
                        if (!string.IsNullOrEmpty(tagText))
                        {
                            AddTagFromText(tagText);
                        }
                    }
                    // Keep the last part (incomplete tag) in input
                    _inputText = tags[tags.Length - 1].Trim();
                    OnPropertyChanged(nameof(InputText));
                }
                
                // Suggestions are computed from the text left after any comma split.
                UpdateAutocompleteSuggestions();
            }
        }

        public bool IsAutocompleteOpen
        {
            get => _isAutocompleteOpen;
            set
            {
                _isAutocompleteOpen = value;
                OnPropertyChanged(nameof(IsAutocompleteOpen));
            }
        }

        public ObservableCollection<Tag> AutocompleteSuggestions
        {
            get => _autocompleteSuggestions;
            set
            {
                _autocompleteSuggestions = value;
                OnPropertyChanged(nameof(AutocompleteSuggestions));
            }
        }

        public bool ShowQuickAddButtons
        {
            get => _showQuickAddButtons;
            set
            {
                _showQuickAddButtons = value;
                OnPropertyChanged(nameof(ShowQuickAddButtons));
            }
        }

        public ObservableCollection<string> QuickAddTags
        {
            get => _quickAddTags;
            set
            {
                _quickAddTags = value;
                OnPropertyChanged(nameof(QuickAddTags));
            }
        }

        public RoomTagInputControl()
        {
            InitializeComponent();
            DataContext = this;
            
            // Initialize quick add tags
            LoadQuickAddTags();
        }

        private void LoadQuickAddTags()
        {
            var commonTags = new List<string>
            {
                "cozy", "modern", "luxury", "minimalist", "vintage",
                "romantic", "party", "relaxing", "spacious", "intimate"
            };
            QuickAddTags = new ObservableCollection<string>(commonTags);
        }

        private void UpdateAutocompleteSuggestions()
        {
            // Blank input clears the current suggestion list in place and closes the popup.
            if (string.IsNullOrWhiteSpace(InputText))
            {
                AutocompleteSuggestions.Clear();
                IsAutocompleteOpen = false;
                return;
            }

            // Up to 8 suggestions are requested and those already added are then removed, so fewer
            // than 8 may be shown.
            var suggestions = TagManager.GetSuggestions(InputText, 8);

            // Filter out tags that are already added
            var existingTagNames = Tags.Select(t => t.Name.ToLower()).ToHashSet();
            var filteredSuggestions = suggestions
                .Where(s => !existingTagNames.Contains(s.ToLower()))
                .Select(name => new Tag(name, TagManager.GetTagCategory(name)))
                .ToList();

            // A new collection is assigned rather than the old one filled, so the setter's
            // notification updates the binding.
            AutocompleteSuggestions = new ObservableCollection<Tag>(filteredSuggestions);
            IsAutocompleteOpen = filteredSuggestions.Count > 0;
        }

        private void TagInputTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Handling the comma keys keeps the comma out of the text box; the comma split in
            // InputText covers commas that reach InputText any other way.
            if (e.Key == Key.Enter)
            {
                AddCurrentInputAsTag();
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                IsAutocompleteOpen = false;
                // Clearing InputText also empties the suggestions through
                // UpdateAutocompleteSuggestions.
                InputText = string.Empty;
                e.Handled = true;
            }
            else if (e.Key == Key.OemComma || e.Key == Key.Separator) // Comma key or numpad separator key
            {
                AddCurrentInputAsTag();
                e.Handled = true;
            }
        }

        private void TagInputTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            UpdateAutocompleteSuggestions();
        }

        private void TagInputTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Delay closing autocomplete to allow clicking on suggestions
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!AutocompletePopup.IsMouseOver)
                {
                    IsAutocompleteOpen = false;
                }
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// After the chosen suggestion is added, the input is cleared and focus returns to the text
        /// box for the next tag.
        /// </summary>
        private void SuggestionItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is Border border && border.DataContext is Tag tag)
            {
                AddTag(tag);
                InputText = string.Empty;
                IsAutocompleteOpen = false;
                TagInputTextBox.Focus();
            }
        }

        /// <summary>
        /// Clicking a chip removes that tag.
        /// </summary>
        private void TagChip_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is Border border && border.DataContext is Tag tag)
            {
                RemoveTag(tag);
            }
        }

        private void QuickAddButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button && button.Content is string tagName)
            {
                AddTag(new Tag(tagName, TagManager.GetTagCategory(tagName)));
            }
        }

        private void AddCurrentInputAsTag()
        {
            if (!string.IsNullOrWhiteSpace(InputText))
            {
                var tagName = InputText.Trim();
                var tag = new Tag(tagName, TagManager.GetTagCategory(tagName));
                AddTag(tag);
                InputText = string.Empty;
            }
        }

        private void AddTagFromText(string tagText)
        {
            if (!string.IsNullOrWhiteSpace(tagText))
            {
                var tagName = tagText.Trim();
                var tag = new Tag(tagName, TagManager.GetTagCategory(tagName));
                AddTag(tag);
            }
        }

        /// <summary>
        /// Names are compared ignoring case, so adding "Cozy" when "cozy" exists does nothing.
        /// </summary>
        public void AddTag(Tag tag)
        {
            // Prevent duplicates
            if (!Tags.Any(t => t.Name.Equals(tag.Name, StringComparison.OrdinalIgnoreCase)))
            {
                Tags.Add(tag);
                OnPropertyChanged(nameof(Tags));
            }
        }

        public void RemoveTag(Tag tag)
        {
            Tags.Remove(tag);
            OnPropertyChanged(nameof(Tags));
        }

        public void ClearTags()
        {
            Tags.Clear();
            OnPropertyChanged(nameof(Tags));
        }

        /// <summary>
        /// The string format is whatever TagManager.TagsToString produces from the tags in their
        /// current order.
        /// </summary>
        public string GetTagsString()
        {
            return TagManager.TagsToString(Tags.ToList());
        }

        /// <summary>
        /// Replaces the whole list without the duplicate check in AddTag; the new collection is
        /// announced through the Tags setter.
        /// </summary>
        public void SetTagsFromString(string tagsString)
        {
            var tags = TagManager.ParseTags(tagsString);
            Tags = new ObservableCollection<Tag>(tags);
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
