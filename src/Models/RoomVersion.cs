/*
 * Records that a room is a version of a main room, ordered by VersionIndex (0 for the main one, 1
 * upward for versions), with CreatedAt stamped in UTC.
 */
using System.ComponentModel.DataAnnotations;

namespace OutfitManager.Models
{
    public class RoomVersion
    {
        [Key]
        public Guid Id { get; set; } = Guid.NewGuid();

        [Required]
        public Guid MainRoomId { get; set; }

        [Required]
        public Guid VersionRoomId { get; set; }

        /// <summary>
        /// 0 = main, 1..n = version order
        /// </summary>
        [Required]
        public int VersionIndex { get; set; }

        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    }
}
