/*
 * Code-behind for an About panel that only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace OutfitManager.Views.About
{
    public partial class AboutSection : UserControl
    {
        public AboutSection()
        {
            InitializeComponent();
        }
    }
}
