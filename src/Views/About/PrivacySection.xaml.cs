/*
 * Code-behind for the About privacy panel; it just loads the XAML.
 */
using System.Windows.Controls;

namespace OutfitManager.Views.About
{
    public partial class PrivacySection : UserControl
    {
        public PrivacySection()
        {
            InitializeComponent();
        }
    }
}
