/*
 * Code-behind for a How To Use help panel; the XAML holds everything.
 */
using System.Windows.Controls;

namespace OutfitManager.Views.HowToUse
{
    public partial class AdvancedFeaturesSection : UserControl
    {
        public AdvancedFeaturesSection()
        {
            InitializeComponent();
        }
    }
}
