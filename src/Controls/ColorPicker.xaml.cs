/*
 * Lets the user pick a color as a string. Preset buttons write their Tag string into the
 * SelectedColor dependency property, and that property's change callback repaints the ColorPreview
 * element with the parsed color.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace OutfitManager.Controls
{
    public partial class ColorPicker : UserControl
    {
        /// <summary>
        /// The default "#FF6B9D" is a string, not a Color. WPF runs OnSelectedColorChanged only
        /// when the value changes, so the default value on its own never triggers a preview update.
        /// </summary>
        public static readonly System.Windows.DependencyProperty SelectedColorProperty =
            System.Windows.DependencyProperty.Register(nameof(SelectedColor), typeof(string), typeof(ColorPicker),
                new System.Windows.PropertyMetadata("#FF6B9D", OnSelectedColorChanged));

        public string SelectedColor
        {
            get => (string)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }

        public ColorPicker()
        {
            InitializeComponent();
        }

        private static void OnSelectedColorChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if (d is ColorPicker picker)
            {
                picker.UpdateColorPreview();
            }
        }

        private void UpdateColorPreview()
        {
            if (ColorPreview != null)
            {
                try
                {
                    // Any string that ColorConverter cannot parse lands in the catch below and
                    // shows pink, instead of throwing out of a property-change callback.
                    var color = (Color)ColorConverter.ConvertFromString(SelectedColor);
                    ColorPreview.Background = new SolidColorBrush(color);
                }
                catch
                {
                    ColorPreview.Background = new SolidColorBrush(Colors.Pink);
                }
            }
        }

        private void ColorButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Buttons whose Tag is not a string are ignored. The assignment goes through the
            // dependency property, so the preview repaint follows through OnSelectedColorChanged.
            if (sender is Button button && button.Tag is string color)
            {
                SelectedColor = color;
            }
        }

        private void CustomColor_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.MessageBox.Show(
                "Custom color picker is not implemented yet. Please use one of the predefined colors.",
                "Custom Color",
                System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Information);
        }
    }
}
