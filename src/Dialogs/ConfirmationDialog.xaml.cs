/*
 * Asks the user to confirm, binding its title, message and button text to the window itself as
 * DataContext, and reports the answer through DialogResult: true on confirm, false on cancel.
 */
using System.Windows;

namespace OutfitManager.Dialogs
{
    public partial class ConfirmationDialog : Window
    {
        public bool DontAskAgain { get; set; }
        /// <summary>
        /// This hides Window.Title, but the XAML binding resolves Window.Title (a dependency
        /// property) first, so the constructors copy it there.
        /// </summary>
        public string Title { get; set; } = "Confirmation";
        public string Message { get; set; } = "Are you sure?";
        public string ConfirmButtonText { get; set; } = "Confirm";

        public ConfirmationDialog()
        {
            InitializeComponent();
            base.Title = Title;
            // These are plain properties without change notification, so the bindings read them
            // only when DataContext is set; values changed later will not show, which is why
            // DataContext is assigned last.
            DataContext = this;
        }

        public ConfirmationDialog(string title, string message, string confirmButtonText = "Confirm")
        {
            InitializeComponent();
            Title = title;
            Message = message;
            ConfirmButtonText = confirmButtonText;
            base.Title = Title;
            DataContext = this;
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
