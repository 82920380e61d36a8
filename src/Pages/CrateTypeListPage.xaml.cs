/*
 * Shows crate types from the app database and filters them by name as the user types. allItems
 * holds the loaded list, and FilteredItems, the bound view, is rebuilt from it on each search;
 * taps open the edit page.
 */
using System.Collections.ObjectModel;
using solver.mandi.shared.Models;

namespace solver.mandi.app.ui.Pages;

public partial class CrateTypeListPage : ContentPage
{
    private ObservableCollection<CrateTypeModel> allItems = new ObservableCollection<CrateTypeModel>();
    public ObservableCollection<CrateTypeModel> FilteredItems { get; set; } = new ObservableCollection<CrateTypeModel>();

    public CrateTypeListPage()
    {
        InitializeComponent();
        BindingContext = this;
        // Not awaited, so items appear after construction; a search made before loading finishes
        // filters an empty list.
        LoadCrateType();
    }

    private async void LoadCrateType()
    {
        var data = await App.Database.GetAllAsync<CrateTypeModel>();
        allItems = new ObservableCollection<CrateTypeModel>(data);
        FilteredItems.Clear();
        foreach (var item in allItems)
        {
            FilteredItems.Add(item);
        }
    }

    private void ItemSearchBar_TextChanged(object sender, TextChangedEventArgs e)
    {
        var keyword = e.NewTextValue?.ToLower() ?? "";
        FilteredItems.Clear();
        // Null names never match; an empty keyword keeps every named item.
        foreach (var item in allItems.Where(item => (item.CrateTypeName?.ToLower().Contains(keyword) ?? false)))
        {
            FilteredItems.Add(item);
        }
    }

    private async void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var selected = e.CurrentSelection.FirstOrDefault() as CrateTypeModel;
        if (selected != null)
        {
            // Resetting the selection after navigation lets the same item be tapped again; the
            // null selection event this raises is ignored by the check above.
            await Navigation.PushAsync(new CrateTypePage(selected));
            ((CollectionView)sender).SelectedItem = null;
        }
    }

    private async void OnAddClicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new CrateTypePage());
    }
}
