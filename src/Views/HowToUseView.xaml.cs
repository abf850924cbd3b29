using System;
using System.Windows;
using System.Windows.Controls;
using OutfitManager.Views.HowToUse;

namespace OutfitManager.Views
{
    public partial class HowToUseView : UserControl
    {
        /// <summary>
        /// Sections load on Loaded rather than here, so the list and content area exist before the
        /// first one is chosen.
        /// </summary>
        public HowToUseView()
        {
            InitializeComponent();
            Loaded += HowToUseView_Loaded;
        }

        private void HowToUseView_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // With an empty section list nothing is selected and the content area stays blank.
                if (ContentArea != null && SectionsListBox != null && SectionsListBox.Items.Count > 0)
                {
                    // Select first item by default
                    if (SectionsListBox.SelectedIndex < 0)
                    {
                        SectionsListBox.SelectedIndex = 0;
                    }

                    // Load current section
                    LoadSection(SectionsListBox.SelectedIndex);
                }
            }
            catch (Exception)
            {
                // Silent error handling for production
            }
        }

        private void SectionsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when the selection is cleared; that is ignored, so the last
            // section stays on screen.
            if (SectionsListBox.SelectedIndex >= 0)
            {
                LoadSection(SectionsListBox.SelectedIndex);
            }
        }

        private void LoadSection(int index)
        {
            try
            {
                if (ContentArea == null)
                    return;

                // Clear current content
                ContentArea.Content = null;

                // Load new section based on index
                UserControl? section = null;

                // Case numbers follow the order of the ListBoxItems in the XAML, so reordering the
                // list needs the same change here. Any other index leaves the content area empty,
                // since it was cleared above.
                switch (index)
                {
                    case 0:
                        section = new GettingStartedSection();
                        break;
                    case 1:
                        section = new ManagingOutfitsSection();
                        break;
                    case 2:
                        section = new UsingCalendarSection();
                        break;
                    case 3:
                        section = new RoomManagementSection();
                        break;
                    case 4:
                        section = new AdvancedFeaturesSection();
                        break;
                    case 5:
                        section = new TipsTricksSection();
                        break;
                }

                if (section != null)
                {
                    ContentArea.Content = section;
                }
            }
            catch (Exception)
            {
                // Silent error handling for production
            }
        }

        private void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Both sides are lowercased, so matching ignores case.
            var searchText = SearchTextBox.Text?.ToLower() ?? string.Empty;
            
            // Show/hide placeholder
            if (SearchPlaceholder != null)
            {
                SearchPlaceholder.Visibility = string.IsNullOrEmpty(searchText) ? Visibility.Visible : Visibility.Collapsed;
            }
            
            // Filter sections based on search
            foreach (ListBoxItem item in SectionsListBox.Items)
            {
                var content = item.Content?.ToString() ?? string.Empty;
                // Filtering only collapses items. A hidden item that is selected stays selected
                // and its section stays shown.
                item.Visibility = string.IsNullOrEmpty(searchText) || 
                                 content.ToLower().Contains(searchText)
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            }
        }
    }
}
