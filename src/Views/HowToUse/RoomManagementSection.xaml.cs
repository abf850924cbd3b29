/*
 * Code-behind for a How To Use help panel; content comes from XAML only.
 */
using System.Windows.Controls;

namespace OutfitManager.Views.HowToUse
{
    public partial class RoomManagementSection : UserControl
    {
        public RoomManagementSection()
        {
            InitializeComponent();
        }
    }
}
