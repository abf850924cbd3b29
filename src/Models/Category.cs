/*
 * A plain record for an outfit category, listed in SortOrder order. GetDefaultCategories builds a
 * new list of seven default objects on every call, so callers can change what it returns without
 * affecting later calls.
 */
using System.ComponentModel.DataAnnotations;

namespace OutfitManager.Models
{
    /// <summary>
    /// A user-defined outfit category; Guid.Empty as Id means it is not stored yet.
    /// </summary>
    public class Category
    {
        /// <summary>
        /// The context stores this Id as text and generates one on add when it is still unset.
        /// </summary>
        [Key]
        public Guid Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public string Color { get; set; } = string.Empty;
        public string Icon { get; set; } = string.Empty;
        /// <summary>
        /// The defaults use 0 to 6, so a user category given 7, as in DatabaseTests, lists after
        /// all of them.
        /// </summary>
        public int SortOrder { get; set; }

        /// <summary>
        /// The seven defaults that DatabaseMigrationTool seeds, with the same Ids.
        /// </summary>
        public static List<Category> GetDefaultCategories() => new List<Category>
        {
            new Category { Id = Guid.Parse("550e8400-e29b-41d4-a716-446655440000"), Name = "Party", Color = "#d946ef", Icon = "🎉", SortOrder = 0 },
            new Category { Id = Guid.Parse("550e8400-e29b-41d4-a716-446655440001"), Name = "Casual", Color = "#8b5cf6", Icon = "👕", SortOrder = 1 },
            new Category { Id = Guid.Parse("550e8400-e29b-41d4-a716-446655440002"), Name = "Elegant", Color = "#ec4899", Icon = "💎", SortOrder = 2 },
            new Category { Id = Guid.Parse("550e8400-e29b-41d4-a716-446655440003"), Name = "Sport", Color = "#06b6d4", Icon = "⚽", SortOrder = 3 },
            new Category { Id = Guid.Parse("550e8400-e29b-41d4-a716-446655440004"), Name = "Beach", Color = "#f9a8d4", Icon = "🏖️", SortOrder = 4 },
            new Category { Id = Guid.Parse("550e8400-e29b-41d4-a716-446655440005"), Name = "Fantasy", Color = "#c084fc", Icon = "🦄", SortOrder = 5 },
            new Category { Id = Guid.Parse("550e8400-e29b-41d4-a716-446655440006"), Name = "Business", Color = "#a855f7", Icon = "💼", SortOrder = 6 }
        };
    }
}
