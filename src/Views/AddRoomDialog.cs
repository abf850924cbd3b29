using OutfitManager.Models;

namespace OutfitManager.Views
{
    /// <summary>
    /// The room counterpart of AddOutfitDialog: EditRoomDialog over a new room, which Room holds
    /// once DialogResult is true.
    /// </summary>
    public class AddRoomDialog : EditRoomDialog
    {
        public AddRoomDialog() : base(new Room())
        {
            Title = "Add Room";
        }
    }
}
