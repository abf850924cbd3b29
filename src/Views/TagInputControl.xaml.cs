/*
 * A tag-entry box that turns typed text into Tag objects held in an observable list, offering
 * autocomplete and one-click quick-add buttons. Text becomes tags in four ways: Enter or the comma
 * key commits the whole input, commas inside an assigned value split off finished parts, and a
 * click on a suggestion or quick-add button adds that tag. Every path ends in AddTag, which drops
 * case-insensitive duplicates. Each change to InputText recomputes suggestions from TagManager,
 * leaving out tags already chosen. GetTagsString and SetTagsFromString convert the list to and
 * from TagManager's string form.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using OutfitManager.Models;
using OutfitManager.Services;

namespace OutfitManager.Views
{
    /// <summary>
    /// Interaction logic for TagInputControl.xaml
    /// </summary>
    public partial class TagInputControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Replaced wholesale by the Tags setter and SetTagsFromString, so code holding the old
        /// collection stops seeing updates.
        /// </summary>
        private ObservableCollection<Tag> _tags = new();
        private string _inputText = string.Empty;
        private ObservableCollection<Tag> _autocompleteSuggestions = new();
        private bool _isAutocompleteOpen = false;
        private bool _showQuickAddButtons = true;
        private ObservableCollection<string> _quickAddTags = new();

        public ObservableCollection<Tag> Tags
        {
            get => _tags;
            set
            {
                _tags = value;
                OnPropertyChanged(nameof(Tags));
            }
        }

        public string InputText
        {
            get => _inputText;
            set
            {
                _inputText = value;
                OnPropertyChanged(nameof(InputText));
                
                // Check if comma was typed - extract tag before comma
                if (!string.IsNullOrEmpty(value) && value.Contains(','))
                {
                    // Every part before the last comma counts as finished. For example, "red,
                    // blue,gr" splits into "red", " blue" and "gr", adds red and blue, and leaves
                    // "gr" in the box. Empty parts such as those from ",," are skipped.
                    var parts = value.Split(',');
                    // Process all parts except the last one (which might be incomplete)
                    for (int i = 0; i < parts.Length - 1; i++)
                    {
                        var tagText = parts[i].Trim();
                        if (!string.IsNullOrEmpty(tagText))
                        {
                            AddTagFromText(tagText);
                        }
                    }
                    // Keep the last part in the input (might be incomplete)
                    _inputText = parts[parts.Length - 1].Trim();
                    // The field is written directly so the split does not run again. This second
                    // notification pushes the shortened text back to the bound box.
                    OnPropertyChanged(nameof(InputText));
                }
                
                // This runs after the split, so suggestions match only the remaining text.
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

        public TagInputControl()
        {
            InitializeComponent();
            // Bindings in the XAML resolve against this control's own properties rather than an
            // inherited context.
            DataContext = this;
            // QuickAddTags is replaced with a new collection, and the setter's notification
            // refreshes the bound buttons.
            LoadQuickAddTags();
        }

        private void LoadQuickAddTags()
        {
            // Load common tags for quick add
            var commonTags = new List<string>
            {
                "red", "blue", "black", "white", "sexy", "cute", "elegant", 
                "casual", "party", "date"
            };
            
            QuickAddTags = new ObservableCollection<string>(commonTags);
        }

        private void UpdateAutocompleteSuggestions()
        {
            // Blank or whitespace input clears and closes the suggestion list.
            if (string.IsNullOrWhiteSpace(InputText))
            {
                AutocompleteSuggestions.Clear();
                IsAutocompleteOpen = false;
                return;
            }

            var suggestions = TagManager.GetSuggestions(InputText, 8);
            // Suggestions matching a chosen tag are dropped after lowercasing both sides. For
            // example, with "Red" already chosen, input "re" that yields "red" and "rect" offers
            // only "rect".
            var existingTagNames = Tags.Select(t => t.Name.ToLower()).ToHashSet();
            var filteredSuggestions = suggestions
                .Where(s => !existingTagNames.Contains(s.ToLower()))
                .Select(s => new Tag(s, TagManager.GetTagCategory(s)))
                .ToList();

            AutocompleteSuggestions = new ObservableCollection<Tag>(filteredSuggestions);
            // The popup opens only when at least one suggestion survives the filter.
            IsAutocompleteOpen = filteredSuggestions.Count > 0;
        }

        private void TagInputTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Enter)
            {
                // Committing the input clears it through the property, which also closes the
                // suggestion list.
                AddCurrentInputAsTag();
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                IsAutocompleteOpen = false;
                // Clearing through the property re-runs the suggestion update on empty text.
                InputText = string.Empty;
                e.Handled = true;
            }
            else if (e.Key == Key.OemComma || e.Key == Key.Separator)
            {
                // Check if we should add the tag
                AddCurrentInputAsTag();
                // The comma key commits the current text as a tag, and marking the key handled
                // stops further processing of that key press.
                e.Handled = true;
            }
        }

        private void TagInputTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            UpdateAutocompleteSuggestions();
        }

        private void TagInputTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Delay closing to allow clicking on suggestions
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!AutocompletePopup.IsMouseOver)
                {
                    IsAutocompleteOpen = false;
                }
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void SuggestionItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Each suggestion Border's DataContext is the Tag built in
            // UpdateAutocompleteSuggestions.
            if (sender is Border border && border.DataContext is Tag tag)
            {
                AddTag(tag);
                InputText = string.Empty;
                IsAutocompleteOpen = false;
                // Focus returns to the text box so the user can keep typing after picking a
                // suggestion.
                TagInputTextBox.Focus();
            }
        }

        private void TagChip_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is Border border && border.DataContext is Tag tag)
            {
                // A click on a chip removes that chip's Tag from the list.
                RemoveTag(tag);
            }
        }

        private void QuickAddButton_Click(object sender, RoutedEventArgs e)
        {
            // Only buttons whose Content is a string act. The category is looked up the same way
            // as for typed tags, and repeats are ignored by AddTag.
            if (sender is Button button && button.Content is string tagName)
            {
                var category = TagManager.GetTagCategory(tagName);
                var tag = new Tag(tagName, category);
                AddTag(tag);
            }
        }

        private void AddCurrentInputAsTag()
        {
            if (string.IsNullOrWhiteSpace(InputText))
                return;

            var tagName = InputText.Trim();
            var category = TagManager.GetTagCategory(tagName);
            var tag = new Tag(tagName, category);
            AddTag(tag);
            // Clearing through the property re-runs the suggestion update and closes the list.
            InputText = string.Empty;
        }

        /// <summary>
        /// This is called by the InputText setter for each finished comma part. It leaves InputText
        /// alone because the setter stores the remainder itself.
        /// </summary>
        private void AddTagFromText(string tagText)
        {
            if (string.IsNullOrWhiteSpace(tagText))
                return;

            var tagName = tagText.Trim();
            var category = TagManager.GetTagCategory(tagName);
            var tag = new Tag(tagName, category);
            AddTag(tag);
        }

        public void AddTag(Tag tag)
        {
            // Check if tag already exists (case insensitive)
            if (!Tags.Any(t => t.Name.Equals(tag.Name, StringComparison.OrdinalIgnoreCase)))
            {
                Tags.Add(tag);
                OnPropertyChanged(nameof(Tags));
            }
        }

        public void RemoveTag(Tag tag)
        {
            // Removal uses the collection's own equality for Tag, and a tag that is not in the
            // list is ignored.
            Tags.Remove(tag);
            OnPropertyChanged(nameof(Tags));
        }

        public void ClearTags()
        {
            Tags.Clear();
            OnPropertyChanged(nameof(Tags));
        }

        public string GetTagsString()
        {
            return TagManager.TagsToString(Tags.ToList());
        }

        public void SetTagsFromString(string tagsString)
        {
            var tags = TagManager.ParseTags(tagsString);
            // A new collection replaces the old one, and the Tags setter notifies bindings of the
            // swap.
            Tags = new ObservableCollection<Tag>(tags);
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
