/*
 * Code-behind for a How To Use help panel; everything is defined in XAML.
 */
using System.Windows.Controls;

namespace OutfitManager.Views.HowToUse
{
    public partial class UsingCalendarSection : UserControl
    {
        public UsingCalendarSection()
        {
            InitializeComponent();
        }
    }
}
