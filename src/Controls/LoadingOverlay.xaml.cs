/*
 * Code-behind that only loads the control's XAML layout in its constructor.
 */
using System.Windows.Controls;

namespace OutfitManager.Controls
{
    public partial class LoadingOverlay : UserControl
    {
        public LoadingOverlay()
        {
            InitializeComponent();
        }
    }
}
