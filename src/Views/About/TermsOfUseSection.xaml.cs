/*
 * Code-behind for the About terms panel; it only loads the XAML.
 */
using System.Windows.Controls;

namespace OutfitManager.Views.About
{
    public partial class TermsOfUseSection : UserControl
    {
        public TermsOfUseSection()
        {
            InitializeComponent();
        }
    }
}
