/*
 * Code-behind for a user control with a help button, whose constructor loads its XAML layout.
 */
using System.Windows.Controls;

namespace OutfitManager.Controls
{
    public partial class HelpIcon : UserControl
    {
        public HelpIcon()
        {
            InitializeComponent();
        }

        private void HelpButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (sender is Button button && button.ToolTip != null)
            {
            }
        }
    }
}
