namespace OutfitManager.Models
{
    /// <summary>
    /// Everything the JSON storage keeps: appdata.json whole, or split over the Data folder's files.
    /// </summary>
    public class AppData
    {
        public string BaseOutfitDirectory { get; set; } = string.Empty;
        public List<Avatar> Avatars { get; set; } = new List<Avatar>();
        public List<Outfit> Outfits { get; set; } = new List<Outfit>();
        public List<object> Collections { get; set; } = new List<object>();
        public List<Event> Events { get; set; } = new List<Event>();
        public List<Room> Rooms { get; set; } = new List<Room>();
        public Guid? LastUsedAvatarId { get; set; }
        public AppMode LastUsedMode { get; set; }
    }
}
