using System;
using System.Windows;

namespace OutfitManager.Views
{
    public partial class CustomMessageBox : Window
    {
        public string Title { get; }
        public string Message { get; }
        public string Button1Text { get; }
        public string? Button2Text { get; }
        public Action Button1Action { get; }
        public Action? Button2Action { get; }
        /// <summary>
        /// The second button is hidden only when button2Text is null.
        /// </summary>
        public Visibility Button2Visibility => Button2Text != null ? Visibility.Visible : Visibility.Collapsed;

        public CustomMessageBox(string title, string message, string button1Text, string? button2Text, Action button1Action, Action? button2Action)
        {
            InitializeComponent();

            Title = title;
            Message = message;
            Button1Text = button1Text;
            Button2Text = button2Text;
            Button1Action = button1Action;
            Button2Action = button2Action;

            // The properties raise no change notifications, so all of them are assigned before
            // DataContext is set and the bindings read final values.
            // The heading binding resolves Window.Title, which this Title hides.
            base.Title = title;
            DataContext = this;
        }

        private void Button1_Click(object sender, RoutedEventArgs e)
        {
            // The action runs before DialogResult and Close, so an exception thrown from it leaves
            // the dialog open.
            Button1Action?.Invoke();
            DialogResult = true;
            Close();
        }

        private void Button2_Click(object sender, RoutedEventArgs e)
        {
            Button2Action?.Invoke();
            DialogResult = false;
            Close();
        }
    }
}
