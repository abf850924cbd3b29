/*
 * Code-behind for a How To Use help panel; it just loads the XAML.
 */
using System.Windows.Controls;

namespace OutfitManager.Views.HowToUse
{
    public partial class TipsTricksSection : UserControl
    {
        public TipsTricksSection()
        {
            InitializeComponent();
        }
    }
}
