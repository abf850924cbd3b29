using OutfitManager.Models;
using OutfitManager.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace OutfitManager.Dialogs
{
    public partial class SingleRoomTransferDialog : Window
    {
        /// <summary>
        /// The numeric value of each mode is one less than the number of slots it moves, so
        /// FourSlot = 3 covers the main room plus three versions.
        /// </summary>
        public enum TransferMode
        {
            Single = 0,      // Upload/Download single room only
            TwoSlot = 1,     // Upload/Download room + V2 (2 slots total)
            ThreeSlot = 2,   // Upload/Download room + V2 + V3 (3 slots total)
            FourSlot = 3     // Upload/Download room + V2 + V3 + V4 (4 slots total)
        }

        public bool Proceed { get; private set; }
        /// <summary>
        /// Stays null when the dialog closes through Cancel or the window frame; callers should
        /// check Proceed before reading it.
        /// </summary>
        public string Mode { get; private set; }
        public int? SelectedVersionIndex { get; private set; }
        public TransferMode SelectedTransferMode { get; private set; } = TransferMode.Single;

        public SingleRoomTransferDialog(Room mainRoom, DatabaseService dbService, bool isUpload)
        {
            InitializeComponent();

            // Configure for Upload or Download
            if (isUpload)
            {
                HeaderText.Text = "Upload Room";
                RoomNameText.Text = $"Which room would you like to upload?\n\n• {mainRoom.Name} (Main Room)";
                InfoNoteText.Text = "Note: All photos and settings will be transferred.";
                OptionsListPanel.Visibility = Visibility.Collapsed; // Hide expanding options list
                // Configure upload buttons
                soloTransferButton.Content = "Solo Upload";
                // Solo buttons go through Confirm, which clears any version index and forces
                // Single mode.
                soloTransferButton.Click += (s, e) => { Mode = "Upload"; Confirm(); };
                
                // Show V2 upload button if V2 exists
                _ = ShowV2OptionAsync(mainRoom, dbService, isUpload);
                
                // Show or hide versions button based on whether versions exist
                _ = CheckAndShowVersionsButtonAsync(mainRoom, dbService, isUpload);
            }
            else
            {
                HeaderText.Text = "Download Room";
                RoomNameText.Text = $"Which room would you like to download?\n\n✓ {mainRoom.Name} (Main Room)";
                InfoNoteText.Text = "Note: Download will create a new copy with your unique room code and editor password.";
                OptionsListPanel.Visibility = Visibility.Collapsed; // Hide expanding options list
                // Configure download buttons
                soloTransferButton.Content = "Solo Download";
                soloTransferButton.Click += (s, e) => { Mode = "Download"; Confirm(); };
                
                // Hide V2 download button - only V1 can be downloaded
                btnSingleV2.Visibility = Visibility.Collapsed;
                
                // Check if this room is a version (V2+) - don't show versions button for versions
                _ = CheckAndShowVersionsButtonAsync(mainRoom, dbService, isUpload);
            }
        }

        /// <summary>
        /// Closes without setting DialogResult, so callers of ShowDialog get false here and must
        /// read Proceed to tell a confirm from a cancel.
        /// </summary>
        private void Confirm()
        {
            Proceed = true;
            SelectedVersionIndex = null;
            SelectedTransferMode = TransferMode.Single;
            Close();
        }

        /// <summary>
        /// Version index 0 is the V2 slot, so a two-slot upload sends the main room plus V2.
        /// </summary>
        private void SelectV2_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Mode = "Upload";
            SelectedVersionIndex = 0;
            SelectedTransferMode = TransferMode.TwoSlot;
            Proceed = true;
            DialogResult = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
        
        /// <summary>
        /// Shows or hides the V2 upload button based on whether V2 exists
        /// </summary>
        private async Task ShowV2OptionAsync(Room mainRoom, DatabaseService dbService, bool isUpload)
        {
            try
            {
                // The constructor only calls this for uploads, but the download branch still hides
                // the button if it is called that way.
                if (!isUpload)
                {
                    // For download, always hide V2 button
                    btnSingleV2.Visibility = Visibility.Collapsed;
                    return;
                }

                // For upload, check if V2 exists before showing V2 button
                var versions = await dbService.GetRoomVersionsAsync(mainRoom.Id);
                var versionService = new VersionManagementService(dbService);
                // Both a version record at index 0 and a room resolved from it are required; a
                // record whose room cannot be loaded leaves the button hidden.
                var v2Version = versions.FirstOrDefault(v => v.VersionIndex == 0);
                var v2Room = v2Version != null ? await versionService.GetVersionRoomAsync(mainRoom, 0) : null;
                
                // Only show V2 button if V2 exists
                if (v2Room != null)
                {
                    btnSingleV2.Visibility = Visibility.Visible;
                    // Only set the button text if it has none yet
                    if (btnSingleV2.Content == null)
                    {
                        btnSingleV2.Content = "2-Slot Upload";
                    }
                }
                else
                {
                    btnSingleV2.Visibility = Visibility.Collapsed;
                }
            }
            catch
            {
                // Default to hiding V2 button if there's an error
                btnSingleV2.Visibility = Visibility.Collapsed;
            }
        }
        
        /// <summary>
        /// Checks if the room has versions and shows/hides the Versions button accordingly
        /// </summary>
        private async Task CheckAndShowVersionsButtonAsync(Room mainRoom, DatabaseService dbService, bool isUpload)
        {
            try
            {
                // For downloads, check if this room is a version (V2+) - hide versions button for versions
                if (!isUpload)
                {
                    var versionService = new VersionManagementService(dbService);
                    var versionInfo = await versionService.GetVersionInfoAsync(mainRoom.Id);
                    
                    // If this room has version info (is a V2+), it's a version - hide versions button
                    if (versionInfo != null)
                    {
                        btnUploadVersions.Visibility = Visibility.Collapsed;
                        return;
                    }
                }
                
                // For uploads, check if versions exist
                var versions = await dbService.GetRoomVersionsAsync(mainRoom.Id);
                
                // Only show versions button if there are actually versions
                if (versions != null && versions.Count > 0)
                {
                    btnUploadVersions.Visibility = Visibility.Visible;
                }
                else
                {
                    btnUploadVersions.Visibility = Visibility.Collapsed;
                }
            }
            catch
            {
                // Default to hiding versions button if there's an error (to be safe)
                btnUploadVersions.Visibility = Visibility.Collapsed;
            }
        }
    }
}
