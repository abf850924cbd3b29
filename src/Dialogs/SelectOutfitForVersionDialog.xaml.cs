/*
 * Lets the user pick one outfit from a given list, with a search box that narrows the list by name
 * or category. The caller reads the choice from SelectedOutfit after ShowDialog returns true.
 */
using OutfitManager.Models;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace OutfitManager.Dialogs;

public partial class SelectOutfitForVersionDialog : Window
{
    private List<Outfit> _allOutfits;
    private List<Outfit> _filteredOutfits;

    public Outfit? SelectedOutfit { get; private set; }

    public SelectOutfitForVersionDialog(List<Outfit> availableOutfits)
    {
        InitializeComponent();
        _allOutfits = availableOutfits;
        // _allOutfits keeps the full list for every search, while the ListBox shows a separate
        // list that is replaced on each filter.
        _filteredOutfits = new List<Outfit>(availableOutfits);
        OutfitsListBox.ItemsSource = _filteredOutfits;
    }

    private void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Both sides are lower-cased, so matching ignores case. An outfit with no category can
        // still match on its name.
        var searchText = SearchTextBox.Text.ToLower();
        
        if (string.IsNullOrWhiteSpace(searchText))
        {
            _filteredOutfits = new List<Outfit>(_allOutfits);
        }
        else
        {
            _filteredOutfits = _allOutfits.Where(o => 
                o.Name.ToLower().Contains(searchText) ||
                (o.CategoryName?.ToLower().Contains(searchText) ?? false)
            ).ToList();
        }

        // Update ListBox
        OutfitsListBox.ItemsSource = null;
        // A new List is built on each change and List raises no change events, so the ListBox is
        // cleared and pointed at the new list.
        OutfitsListBox.ItemsSource = _filteredOutfits;
    }

    private void OutfitsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        SelectButton.IsEnabled = OutfitsListBox.SelectedItem != null;
    }

    private void Select_Click(object sender, RoutedEventArgs e)
    {
        SelectedOutfit = OutfitsListBox.SelectedItem as Outfit;
        DialogResult = true;
        Close();
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        // Cancelling clears SelectedOutfit, so a caller that reads it after a false result sees
        // null.
        SelectedOutfit = null;
        DialogResult = false;
        Close();
    }
}
