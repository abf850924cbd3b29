/*
 * Links a main outfit to one of its version outfits by their Ids, with VersionIndex giving the
 * order. CreatedAt is stamped in UTC, unlike Outfit.DateAdded, which uses local time.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace OutfitManager.Models
{
    public class OutfitVersion
    {
        [Key]
        public Guid Id { get; set; } = Guid.NewGuid();

        [Required]
        public Guid MainOutfitId { get; set; }

        [Required]
        public Guid VersionOutfitId { get; set; }

        /// <summary>
        /// 0 = main, 1..n = version order
        /// </summary>
        [Required]
        public int VersionIndex { get; set; }

        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    }
}
