using OutfitManager.Models;

namespace OutfitManager.Services;

/// <summary>
/// Manages tag parsing, suggestions, and predefined tag library
/// </summary>
public class TagManager
{
    // Predefined tag library organized by category
    private static readonly Dictionary<TagCategory, List<string>> PredefinedTags = new()
    {
        [TagCategory.Color] = new List<string>
        {
            "red", "blue", "pink", "black", "white", "purple", "green",
            "yellow", "orange", "navy", "gray", "brown", "beige", "gold",
            "silver", "burgundy", "teal", "coral", "lime", "maroon",
            "turquoise", "magenta", "cyan", "indigo", "violet", "rose"
        },
        [TagCategory.Style] = new List<string>
        {
            "sexy", "cute", "elegant", "casual", "edgy", "sporty",
            "gothic", "vintage", "modern", "classic", "bohemian",
            "minimalist", "romantic", "bold", "chic", "grunge",
            "preppy", "punk", "retro", "feminine", "masculine",
            "androgynous", "glamorous", "sophisticated", "playful",
            "mysterious", "innocent", "rebellious"
        },
        [TagCategory.Occasion] = new List<string>
        {
            "party", "beach", "date", "club", "formal", "wedding",
            "casual", "work", "gym", "travel", "concert", "dinner",
            "shopping", "photoshoot", "interview", "graduation",
            "birthday", "anniversary", "holiday", "vacation",
            "meeting", "night out", "day out", "special event",
            "everyday", "weekend", "business"
        }
    };

    /// <summary>
    /// Determines the category of a tag based on predefined tags
    /// </summary>
    public static TagCategory GetTagCategory(string tagName)
    {
        // Null, empty and whitespace-only names fall back to Custom rather than throwing.
        if (string.IsNullOrWhiteSpace(tagName))
            return TagCategory.Custom;

        // Lower-casing matters because the built-in list is all lower case; "Red" or " red " still
        // maps to Color.
        string normalized = tagName.ToLower().Trim();

        // A word in two lists gets the first category listed: "casual" is in Style and Occasion
        // and always returns Style.
        foreach (var category in PredefinedTags)
        {
            // List.Contains is an exact, case-sensitive match, so only whole tags match; "night"
            // alone is Custom, not Occasion.
            if (category.Value.Contains(normalized))
                return category.Key;
        }

        return TagCategory.Custom;
    }

    /// <summary>
    /// Gets tag suggestions based on input prefix/substring
    /// </summary>
    public static List<string> GetSuggestions(string input, int maxSuggestions = 10)
    {
        // A blank input gives an empty list instead of every predefined tag.
        if (string.IsNullOrWhiteSpace(input))
            return new List<string>();

        string normalizedInput = input.ToLower().Trim();
        var suggestions = new List<string>();

        // Get all predefined tags that match
        foreach (var category in PredefinedTags)
        {
            // Results are ranked only inside each category, not overall, so all Color matches come
            // before any Style match whatever their position.
            var matches = category.Value
                .Where(tag => tag.Contains(normalizedInput))
                .OrderBy(tag => tag.IndexOf(normalizedInput)) // Prioritize tags that start with input
                .ThenBy(tag => tag.Length); // Then by shorter tags

            // Example: input "ro" in Color gives "rose" (starts at 0) before "maroon" (starts at
            // 3).
            suggestions.AddRange(matches);
        }

        // Remove duplicates and limit results
        return suggestions.Distinct().Take(maxSuggestions).ToList();
    }

    /// <summary>
    /// Parses a comma-separated string of tag names into a list of Tag objects
    /// </summary>
    public static List<Tag> ParseTags(string tagsString)
    {
        if (string.IsNullOrWhiteSpace(tagsString))
            return new List<Tag>();

        // Distinct runs before Tag objects are made, so "Red, red" yields one tag and the first
        // spelling is the one kept.
        return tagsString
            .Split(',', StringSplitOptions.RemoveEmptyEntries)
            .Select(tag => tag.Trim())
            .Where(tag => !string.IsNullOrWhiteSpace(tag))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Select(tagName => new Tag(tagName, GetTagCategory(tagName)))
            .ToList();
    }

    /// <summary>
    /// Converts a list of Tag objects back to a comma-separated string
    /// </summary>
    public static string TagsToString(List<Tag> tags)
    {
        // A null or empty list gives an empty string, which ParseTags turns back into an empty
        // list.
        if (tags == null || tags.Count == 0)
            return string.Empty;

        // Joined with ", " to match ParseTags, which splits on commas and trims the spaces.
        return string.Join(", ", tags.Select(tag => tag.Name));
    }

    /// <summary>
    /// Gets all predefined tags across all categories, sorted alphabetically
    /// </summary>
    public static List<string> GetAllPredefinedTags()
    {
        // Tags in more than one category, such as "casual", appear twice here because there is no
        // Distinct.
        return PredefinedTags.Values.SelectMany(tags => tags).OrderBy(tag => tag).ToList();
    }

    /// <summary>
    /// Gets the predefined tags of a category, sorted alphabetically
    /// </summary>
    public static List<string> GetTagsByCategory(TagCategory category)
    {
        // Custom has no entry in the library, so it returns an empty list.
        return PredefinedTags.TryGetValue(category, out var tags)
            ? tags.OrderBy(tag => tag).ToList()
            : new List<string>();
    }

    /// <summary>
    /// Gets all predefined tags organized by category
    /// </summary>
    public static Dictionary<TagCategory, List<string>> GetAllPredefinedTagsByCategory()
    {
        // Each list is a sorted copy, so callers can change it without touching the shared
        // library.
        return PredefinedTags.ToDictionary(
            kvp => kvp.Key,
            kvp => kvp.Value.OrderBy(tag => tag).ToList()
        );
    }
}
