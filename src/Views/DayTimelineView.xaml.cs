/*
 * Loads its XAML-defined content through InitializeComponent and adds no behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;
using OutfitManager.ViewModels;

namespace OutfitManager.Views
{
    public partial class DayTimelineView : UserControl
    {
        public DayTimelineView()
        {
            InitializeComponent();
        }
    }
}
