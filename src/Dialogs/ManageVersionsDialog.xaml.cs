/*
 * Lets the user attach other outfits to a main outfit as extra versions in four fixed slots, shown
 * as V2 to V5, and detach them again. LoadVersions reads the stored version links, resolves each
 * linked outfit into _currentVersions keyed by slot index, and then UpdateSlotUI redraws each slot
 * and wires its button to the link or the unlink handler. After a successful change, both handlers
 * hand the change to VersionManagementService and call LoadVersions again, so the slots are
 * rebuilt from stored data rather than patched in place.
 */
using OutfitManager.Models;
using OutfitManager.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace OutfitManager.Dialogs;

public partial class ManageVersionsDialog : Window
{
    /// <summary>
    /// The outfit whose slots are being edited. It is never offered as a candidate for its own
    /// slots.
    /// </summary>
    private readonly Outfit _mainOutfit;
    private readonly DatabaseService _databaseService;
    private readonly VersionManagementService _versionService;
    /// <summary>
    /// Maps slot index (0 for V2 up to 3 for V5) to the linked outfit. It is refilled on every
    /// load, and the handlers read it to exclude linked outfits and to find what a slot holds.
    /// </summary>
    private Dictionary<int, Outfit> _currentVersions;

    public ManageVersionsDialog(Outfit mainOutfit, DatabaseService databaseService)
    {
        InitializeComponent();
        
        _mainOutfit = mainOutfit;
        _databaseService = databaseService;
        _versionService = new VersionManagementService(databaseService);
        _currentVersions = new Dictionary<int, Outfit>();

        // The first load waits for Loaded because a constructor cannot await.
        Loaded += ManageVersionsDialog_Loaded;
    }

    private async void ManageVersionsDialog_Loaded(object sender, RoutedEventArgs e)
    {
        TitleTextBlock.Text = $"Manage Versions: {_mainOutfit.Name}";
        MainOutfitNameTextBlock.Text = _mainOutfit.Name;

        await LoadVersions();
    }

    /// <summary>
    /// Failures are shown in a message box instead of propagating. This matters because every
    /// caller is an async void handler.
    /// </summary>
    private async Task LoadVersions()
    {
        try
        {
            // Load all versions for this outfit
            var versions = await _databaseService.GetOutfitVersionsAsync(_mainOutfit.Id);
            
            // Create a dictionary to store outfits by version index
            _currentVersions.Clear();
            
            // Fetch the actual outfit objects for each version
            foreach (var version in versions)
            {
                // Each link is resolved with its own query. A link whose outfit is not found is
                // skipped, so its slot shows as empty.
                var versionOutfit = await _databaseService.GetOutfitAsync(version.VersionOutfitId);
                if (versionOutfit != null)
                {
                    // If two links share a slot index, the later one in the returned order wins.
                    _currentVersions[version.VersionIndex] = versionOutfit;
                }
            }

            // Update UI for each slot
            UpdateSlotUI(0, V2NameTextBlock, V2ActionButton); // V2 at index 0
            UpdateSlotUI(1, V3NameTextBlock, V3ActionButton); // V3 at index 1
            UpdateSlotUI(2, V4NameTextBlock, V4ActionButton); // V4 at index 2
            UpdateSlotUI(3, V5NameTextBlock, V5ActionButton); // V5 at index 3
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Error loading versions: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Redraws one slot from _currentVersions: a filled slot gets the outfit name and an Unlink
    /// button, and an empty slot gets a placeholder and a Link Outfit button. The slot index goes
    /// into the button's Tag so the shared click handlers know which slot was pressed.
    /// </summary>
    private void UpdateSlotUI(int versionIndex, System.Windows.Controls.TextBlock nameTextBlock, System.Windows.Controls.Button actionButton)
    {
        if (_currentVersions.ContainsKey(versionIndex))
        {
            // Version is linked
            var versionOutfit = _currentVersions[versionIndex];
            nameTextBlock.Text = versionOutfit.Name;
            nameTextBlock.Foreground = (System.Windows.Media.Brush)FindResource("PrimaryTextBrush");
            actionButton.Content = "Unlink";
            actionButton.Tag = versionIndex;
            
            // Remove old event handlers and add unlink handler
            actionButton.Click -= LinkVersion_Click;
            // This runs on every reload, so both handlers are detached before one is attached.
            // Detaching a handler that is not attached does nothing, and without this step the
            // button would gain one more handler per reload.
            actionButton.Click -= UnlinkVersion_Click;
            actionButton.Click += UnlinkVersion_Click;
        }
        else
        {
            // Version is not linked
            nameTextBlock.Text = "No version linked";
            nameTextBlock.Foreground = (System.Windows.Media.Brush)FindResource("SecondaryTextBrush");
            actionButton.Content = "Link Outfit";
            actionButton.Tag = versionIndex;
            
            // Remove old event handlers and add link handler
            actionButton.Click -= UnlinkVersion_Click;
            actionButton.Click -= LinkVersion_Click;
            actionButton.Click += LinkVersion_Click;
        }
    }

    private async void LinkVersion_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var button = sender as System.Windows.Controls.Button;
            if (button == null) return;

            // Tag holds the slot index set by UpdateSlotUI, boxed as an int.
            var versionIndex = (int)button.Tag;

            // Get all available outfits (excluding current main outfit). The main window's own
            // copies are offered, so a linked outfit keeps its new name there.
            var allOutfits = (Application.Current.MainWindow?.DataContext as ViewModels.MainViewModel)?.Avatars.SelectMany(a => a.Outfits).ToList()
                ?? await _databaseService.GetOutfitsAsync();
            // Excluding linked outfits keeps one outfit from filling two slots of this main outfit
            // through this dialog.
            var availableOutfits = allOutfits
                .Where(o => o.Id != _mainOutfit.Id) // Exclude main outfit
                .Where(o => !_currentVersions.Values.Any(v => v.Id == o.Id)) // Exclude already linked versions
                .ToList();

            if (availableOutfits.Count == 0)
            {
                MessageBox.Show("No available outfits to link. All outfits are either the main outfit or already linked as versions.", 
                    "No Outfits Available", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Show outfit selection dialog
            var selectionDialog = new SelectOutfitForVersionDialog(availableOutfits);
            // The link is saved only when the picker returns true with a chosen outfit. Cancelling
            // changes nothing.
            if (selectionDialog.ShowDialog() == true && selectionDialog.SelectedOutfit != null)
            {
                // Link the selected outfit as version
                await _versionService.LinkOutfitAsVersionAsync(_mainOutfit, selectionDialog.SelectedOutfit, versionIndex);
                
                // Reload versions to reflect changes
                await LoadVersions();

                // Display numbers start at V2, so the index plus two is shown; index 3, for
                // example, appears as V5.
                MessageBox.Show($"Successfully linked '{selectionDialog.SelectedOutfit.Name}' as V{versionIndex + 2}.", 
                    "Version Linked", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Error linking version: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private async void UnlinkVersion_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var button = sender as System.Windows.Controls.Button;
            if (button == null) return;

            var versionIndex = (int)button.Tag;
            
            if (!_currentVersions.ContainsKey(versionIndex))
                return;

            // The outfit is captured before the reload below drops this slot, so its name is still
            // there for the success message.
            var versionOutfit = _currentVersions[versionIndex];
            
            var result = MessageBox.Show(
                $"Are you sure you want to unlink '{versionOutfit.Name}' from V{versionIndex + 2}?\n\n" +
                "The outfit will not be deleted, just unlinked from this version slot.",
                "Confirm Unlink",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);

            if (result == MessageBoxResult.Yes)
            {
                // Unlink the version
                await _versionService.UnlinkOutfitVersionAsync(_mainOutfit.Id, versionIndex);
                
                // Reload versions to reflect changes
                await LoadVersions();

                MessageBox.Show($"Successfully unlinked '{versionOutfit.Name}' from V{versionIndex + 2}.", 
                    "Version Unlinked", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Error unlinking version: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void Close_Click(object sender, RoutedEventArgs e)
    {
        // Closing always reports true. Changes are applied by the handlers as they happen, not on
        // close.
        DialogResult = true;
        Close();
    }
}
