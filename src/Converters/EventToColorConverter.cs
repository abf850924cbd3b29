/*
 * Maps an Event, or a bare EventType, to a SolidColorBrush so that each event type gets its own
 * fixed fill. Convert accepts either the whole Event or just its type. Both branches parse the
 * same table of hex strings through ColorConverter, and any other input falls back to a gray
 * brush. Conversion runs one way only.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using OutfitManager.Models;
using System.Windows.Media;

namespace OutfitManager.Converters
{
    public class EventToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // An Event is matched first and keyed on its EventType property, so a bound Event
            // never reaches the EventType branch below.
            if (value is Event evt)
            {
                // Each arm builds a new brush on every call. Any EventType value not listed falls
                // to the discard arm, which uses the same string as Other.
                return evt.EventType switch
                {
                    EventType.Party => new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#ec4899")),
                    EventType.Date => new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#f59e0b")),
                    EventType.BeachDay => new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#06b6d4")),
                    EventType.ClubNight => new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#8b5cf6")),
                    EventType.Casual => new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#10b981")),
                    EventType.Formal => new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#ef4444")),
                    EventType.Shopping => new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#f97316")),
                    EventType.Photoshoot => new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#84cc16")),
                    EventType.Other => new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#6b7280")),
                    _ => new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#6b7280"))
                };
            }
            
            // This table repeats the one above entry for entry. Changing a color means editing
            // both switches, or an Event and its bare type will render in different colors.
            if (value is EventType eventType)
            {
                return eventType switch
                {
                    EventType.Party => new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#ec4899")),
                    EventType.Date => new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#f59e0b")),
                    EventType.BeachDay => new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#06b6d4")),
                    EventType.ClubNight => new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#8b5cf6")),
                    EventType.Casual => new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#10b981")),
                    EventType.Formal => new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#ef4444")),
                    EventType.Shopping => new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#f97316")),
                    EventType.Photoshoot => new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#84cc16")),
                    EventType.Other => new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#6b7280")),
                    _ => new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#6b7280"))
                };
            }

            // Null, unrelated types and anything not matched above land here with the named Gray
            // color, not the hex string used for Other.
            return new SolidColorBrush(System.Windows.Media.Colors.Gray);
        }

        /// <summary>
        /// Bindings that use this converter must be one-way, because a write-back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
