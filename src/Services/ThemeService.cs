using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using OutfitManager.Models;
using Point = System.Windows.Point;
using Duration = System.Windows.Duration;

namespace OutfitManager.Services;

/// <summary>
/// Service for managing gender-based theme colors
/// </summary>
public class ThemeService
{
    /// <summary>
    /// Keys are the selectable genders; GetTheme falls back to Female for any other value.
    /// </summary>
    private static readonly Dictionary<Gender, ThemeColors> _themes = new()
    {
        [Gender.Female] = new ThemeColors
        {
            PrimaryAccent = "#FFd946ef",   // Fuchsia
            SecondaryAccent = "#FFec4899", // Pink
            TertiaryAccent = "#FFf9a8d4",  // Light but visible pink
            Background = "#FF1a0a1f",      // Dark purple-black
            Surface = "#FF2d1b3d",         // Purple-dark
            SurfaceLight = "#FF3d2b4d",    // Lighter purple
            Darkest = "#FF0d0514"          // Very dark purple-black
        },
        [Gender.Male] = new ThemeColors
        {
            PrimaryAccent = "#FF06b6d4",   // Cyan
            SecondaryAccent = "#FF0284c7", // Sky blue
            TertiaryAccent = "#FF7dd3fc",  // Light blue
            Background = "#FF0a141f",      // Dark blue-black
            Surface = "#FF1b2d3d",         // Blue-dark
            SurfaceLight = "#FF2b3d4d",    // Lighter blue
            Darkest = "#FF051014"          // Very dark blue-black
        },
        [Gender.Other] = new ThemeColors
        {
            PrimaryAccent = "#FF10b981",   // Emerald
            SecondaryAccent = "#FF059669", // Green
            TertiaryAccent = "#FF6ee7b7",  // Light green
            Background = "#FF0a1f14",      // Dark green-black
            Surface = "#FF1b3d2d",         // Green-dark
            SurfaceLight = "#FF2b4d3d",    // Lighter green
            Darkest = "#FF05140a"          // Very dark green-black
        }
    };

    /// <summary>
    /// Room colours are six-digit hex with no alpha; ColorConverter reads these as fully opaque,
    /// like the #FF forms above.
    /// </summary>
    private static readonly ThemeColors _roomTheme = new()
    {
        PrimaryAccent = "#64748b",     // Slate-500 (grayish-blue)
        SecondaryAccent = "#475569",   // Slate-600 (darker gray-blue)
        TertiaryAccent = "#94a3b8",    // Slate-400 (light gray-blue)
        Background = "#0f1419",        // Deep slate black
        Surface = "#1e293b",           // Slate-800 (dark slate)
        SurfaceLight = "#334155",      // Slate-700 (lighter slate)
        Darkest = "#020617"            // Nearly black slate
    };

    /// <summary>
    /// Applies animated color transitions for the given gender theme
    /// </summary>
    public static void ApplyTheme(Gender gender)
    {
        // An unknown gender leaves the current theme as it is; it is not replaced with the Female
        // fallback used by GetTheme.
        if (!_themes.TryGetValue(gender, out var theme))
            return;

        var app = System.Windows.Application.Current;
        // With no running application, for example under a test host, nothing is changed.
        if (app?.Resources == null)
            return;

        // Update accent gradients
        AnimateColorTransition(
            app.Resources,
            "PrimaryGradient",
            CreateGradientBrush(theme.PrimaryAccent, theme.SecondaryAccent)
        );
        // ActiveGradient gets the same two accents as PrimaryGradient, so the two stay matched.
        AnimateColorTransition(
            app.Resources,
            "ActiveGradient",
            CreateGradientBrush(theme.PrimaryAccent, theme.SecondaryAccent)
        );

        // Animate direct color resources
        AnimateColorTransition(app.Resources, "Accent1Brush", theme.PrimaryAccent);
        // Each key is changed only if it already holds a SolidColorBrush in the application
        // resources; a missing key or another brush type is skipped without an error.
        AnimateColorTransition(app.Resources, "Accent2Brush", theme.SecondaryAccent);
        AnimateColorTransition(app.Resources, "Accent3Brush", theme.TertiaryAccent);
        AnimateColorTransition(app.Resources, "DarkestBrush", theme.Darkest);
        AnimateColorTransition(app.Resources, "DarkBrush", theme.Background);
        AnimateColorTransition(app.Resources, "MediumBrush", theme.Surface);
        AnimateColorTransition(app.Resources, "HoverBrush", theme.SurfaceLight);

        // Update background gradients
        AnimateColorTransition(
            app.Resources,
            "SidebarGradient",
            CreateGradientBrush(theme.Darkest, theme.Background)
        );
        AnimateColorTransition(
            app.Resources,
            "CardGradient",
            CreateGradientBrush(theme.Background, theme.Surface)
        );
    }

    /// <summary>
    /// Gets the room theme (gray theme for rooms)
    /// </summary>
    public static ThemeColors GetRoomTheme()
    {
        // Returns the shared instance, so a caller that sets its properties changes the room theme
        // for everyone.
        return _roomTheme;
    }

    /// <summary>
    /// Applies the gray room theme to resources with animation
    /// </summary>
    public static void ApplyRoomTheme()
    {
        // Same resource keys and order as ApplyTheme, so switching between an outfit and a room
        // swaps every themed brush.
        var theme = _roomTheme;
        var app = System.Windows.Application.Current;
        if (app?.Resources == null)
            return;

        // Update accent gradients
        AnimateColorTransition(
            app.Resources,
            "PrimaryGradient",
            CreateGradientBrush(theme.PrimaryAccent, theme.SecondaryAccent)
        );
        AnimateColorTransition(
            app.Resources,
            "ActiveGradient",
            CreateGradientBrush(theme.PrimaryAccent, theme.SecondaryAccent)
        );

        // Animate direct color resources
        AnimateColorTransition(app.Resources, "Accent1Brush", theme.PrimaryAccent);
        AnimateColorTransition(app.Resources, "Accent2Brush", theme.SecondaryAccent);
        AnimateColorTransition(app.Resources, "Accent3Brush", theme.TertiaryAccent);
        AnimateColorTransition(app.Resources, "DarkestBrush", theme.Darkest);
        AnimateColorTransition(app.Resources, "DarkBrush", theme.Background);
        AnimateColorTransition(app.Resources, "MediumBrush", theme.Surface);
        AnimateColorTransition(app.Resources, "HoverBrush", theme.SurfaceLight);

        // Update background gradients
        AnimateColorTransition(
            app.Resources,
            "SidebarGradient",
            CreateGradientBrush(theme.Darkest, theme.Background)
        );
        AnimateColorTransition(
            app.Resources,
            "CardGradient",
            CreateGradientBrush(theme.Background, theme.Surface)
        );
    }

    /// <summary>
    /// Animates a color brush transition over 500ms with easing
    /// </summary>
    private static void AnimateColorTransition(ResourceDictionary resources, string resourceKey, string color)
    {
        // Indexing a ResourceDictionary with a missing key gives null, so the pattern test also
        // handles absent keys.
        if (resources[resourceKey] is SolidColorBrush currentBrush)
        {
            var targetColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString(color);
            // A new brush is made and the resource replaced, rather than animating the old brush,
            // which may be frozen when it came from XAML.
            var newBrush = new SolidColorBrush(targetColor);

            var colorAnimation = new ColorAnimation
            {
                From = currentBrush.Color,
                To = targetColor,
                Duration = TimeSpan.FromMilliseconds(500),
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseInOut }
            };

            // The animation starts before the brush is stored, so consumers that pick up the
            // change see the fade from the old colour.
            newBrush.BeginAnimation(SolidColorBrush.ColorProperty, colorAnimation);
            resources[resourceKey] = newBrush;
        }
    }

    /// <summary>
    /// Replaces a gradient brush with the new colors, keeping the current stop offsets
    /// </summary>
    private static void AnimateColorTransition(ResourceDictionary resources, string resourceKey, LinearGradientBrush gradientBrush)
    {
        // Only existing LinearGradientBrush resources are replaced; the direction and stop offsets
        // come from the current brush, not from the one passed in.
        if (resources[resourceKey] is LinearGradientBrush currentBrush)
        {
            // Create a new brush with the updated stops
            var newBrush = new LinearGradientBrush
            {
                StartPoint = currentBrush.StartPoint,
                EndPoint = currentBrush.EndPoint,
                GradientStops = new GradientStopCollection()
            };

            // For simplicity, directly replace the brush without animation
            // (Animating gradient stops would be more complex)
            for (int i = 0; i < currentBrush.GradientStops.Count && i < gradientBrush.GradientStops.Count; i++)
            {
                // Stops are paired by position and only up to the shorter count; with three
                // current stops and two new ones, the third stop is dropped.
                newBrush.GradientStops.Add(new GradientStop(
                    gradientBrush.GradientStops[i].Color,
                    currentBrush.GradientStops[i].Offset
                ));
            }

            resources[resourceKey] = newBrush;
        }
    }

    /// <summary>
    /// Creates a linear gradient brush from two color hex strings
    /// </summary>
    private static LinearGradientBrush CreateGradientBrush(string color1, string color2)
    {
        var gradientStops = new GradientStopCollection();
        // The stop at offset 0 takes the first colour and offset 1 the second; only the colours
        // are used by the gradient overload.
        gradientStops.Add(new GradientStop((System.Windows.Media.Color)ColorConverter.ConvertFromString(color1), 0));
        gradientStops.Add(new GradientStop((System.Windows.Media.Color)ColorConverter.ConvertFromString(color2), 1));

        // A diagonal from top left to bottom right; the gradient overload ignores these points and
        // keeps the existing ones.
        return new LinearGradientBrush
        {
            StartPoint = new System.Windows.Point(0, 0),
            EndPoint = new System.Windows.Point(1, 1),
            GradientStops = gradientStops
        };
    }

    /// <summary>
    /// Gets the theme colors for a specific gender
    /// </summary>
    public static ThemeColors GetTheme(Gender gender)
    {
        return _themes.TryGetValue(gender, out var theme)
            ? theme
            : _themes[Gender.Female];
    }

    /// <summary>
    /// Gets the gender symbol for display
    /// </summary>
    public static string GetGenderIcon(Gender gender)
    {
        // Other and any unknown value share the same symbol.
        return gender switch
        {
            Gender.Female => "♀",
            Gender.Male => "♂",
            Gender.Other => "⚥",
            _ => "⚥"
        };
    }

    /// <summary>
    /// Gets a theme color by its type name for the given gender
    /// </summary>
    public static System.Windows.Media.Color GetThemeColor(Gender gender, string colorType)
    {
        var theme = GetTheme(gender);
        // An unknown name gives the primary accent rather than throwing.
        string hexColor = colorType switch
        {
            "PrimaryAccent" => theme.PrimaryAccent,
            "SecondaryAccent" => theme.SecondaryAccent,
            "TertiaryAccent" => theme.TertiaryAccent,
            "Background" => theme.Background,
            "Surface" => theme.Surface,
            "SurfaceLight" => theme.SurfaceLight,
            "Darkest" => theme.Darkest,
            _ => theme.PrimaryAccent
        };

        return (System.Windows.Media.Color)ColorConverter.ConvertFromString(hexColor);
    }
}

/// <summary>
/// Color theme data
/// </summary>
public class ThemeColors
{
    /// <summary>
    /// Values must be strings ColorConverter can parse; an empty string would throw when the theme
    /// is applied.
    /// </summary>
    public string PrimaryAccent { get; set; } = string.Empty;
    public string SecondaryAccent { get; set; } = string.Empty;
    public string TertiaryAccent { get; set; } = string.Empty;
    public string Background { get; set; } = string.Empty;
    public string Surface { get; set; } = string.Empty;
    public string SurfaceLight { get; set; } = string.Empty;
    public string Darkest { get; set; } = string.Empty;
}
