/*
 * Checks that TagManager splits a tag string on commas and trims each tag, drops empties and
 * case-insensitive duplicates keeping the first spelling, and sorts tags into categories. Joining
 * the tags and parsing them again must give the same tags back. Suggestions for a fragment must
 * respect the requested count.
 */
using OutfitManager.Models;
using OutfitManager.Services;
using Xunit;

namespace OutfitManager.Tests;

public class TagTests
{
    [Fact]
    public void Tags_ParseAndJoinRoundTrip_AndSuggestionsForAPrefix()
    {
        var tags = TagManager.ParseTags(" Red, party ,, red, night owl ");
        Assert.Equal([("Red", TagCategory.Color), ("party", TagCategory.Occasion), ("night owl", TagCategory.Custom)],
            tags.Select(t => (t.Name, t.Category)));
        var text = TagManager.TagsToString(tags);
        Assert.Equal("Red, party, night owl", text);
        Assert.Equal(tags, TagManager.ParseTags(text));

        Assert.Equal(["blue", "black"], TagManager.GetSuggestions("Bl", 8));
        var ro = TagManager.GetSuggestions("ro", 3);
        Assert.Equal(3, ro.Count);
        Assert.Equal("rose", ro[0]);
        // Only the first "ro" suggestion is fixed; the others just have to contain the fragment.
        Assert.All(ro, s => Assert.Contains("ro", s));
    }
}
