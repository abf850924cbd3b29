/*
 * Shows one of six About sub-pages in a content area, chosen by the selected index of a section
 * list. On load it selects the first section if none is selected. The load handler and the
 * selection handler both build a fresh page through the same index switch in LoadSection.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace OutfitManager.Views
{
    public partial class AboutView : UserControl
    {
        public AboutView()
        {
            InitializeComponent();
            Loaded += AboutView_Loaded;
        }

        private void AboutView_Loaded(object sender, RoutedEventArgs e)
        {
            // Load the first section by default
            try
            {
                // With no items in the list, nothing is selected and the content area is left as
                // it is.
                if (ContentArea != null && AboutSections != null && AboutSections.Items.Count > 0)
                {
                    if (AboutSections.SelectedIndex < 0)
                    {
                        // Changing SelectedIndex can raise SelectionChanged, so the section may be
                        // built once by that event and again by the call below. The explicit call
                        // means the first page appears whether or not an index was already
                        // selected.
                        AboutSections.SelectedIndex = 0;
                    }
                    LoadSection(AboutSections.SelectedIndex);
                }
            }
            catch (Exception)
            {
            }
        }

        private void AboutSections_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when the selection is cleared, and in that case the current page
            // is kept.
            if (AboutSections.SelectedIndex >= 0)
            {
                LoadSection(AboutSections.SelectedIndex);
            }
        }

        private void LoadSection(int index)
        {
            try
            {
                if (ContentArea == null) return;

                // Because the area is cleared before the switch, an index with no case leaves it
                // empty. For example, index 6 shows a blank area.
                ContentArea.Content = null; // Clear existing content first

                UserControl? newContent = null;

                // The case numbers must follow the order of items in the section list: the first
                // item maps to 0, the sixth to 5.
                switch (index)
                {
                    case 0: // About
                        newContent = new OutfitManager.Views.About.AboutSection();
                        break;
                    case 1: // Support
                        newContent = new OutfitManager.Views.About.SupportSection();
                        break;
                    case 2: // Community
                        newContent = new OutfitManager.Views.About.CommunitySection();
                        break;
                    case 3: // Terms of Use
                        newContent = new OutfitManager.Views.About.TermsOfUseSection();
                        break;
                    case 4: // Privacy
                        newContent = new OutfitManager.Views.About.PrivacySection();
                        break;
                    case 5: // Contact
                        newContent = new OutfitManager.Views.About.ContactSection();
                        break;
                }

                if (newContent != null)
                {
                    ContentArea.Content = newContent;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
