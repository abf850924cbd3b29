/*
 * Code-behind for a How To Use help panel with no logic of its own.
 */
using System.Windows.Controls;

namespace OutfitManager.Views.HowToUse
{
    public partial class ManagingOutfitsSection : UserControl
    {
        public ManagingOutfitsSection()
        {
            InitializeComponent();
        }
    }
}
