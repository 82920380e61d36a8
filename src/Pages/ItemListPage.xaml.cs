/*
 * Shows items read from App.Database in a searchable list and opens ItemsPage, either empty or
 * with the tapped item. allItems keeps the full set, and FilteredItems, which the page binds to,
 * is rebuilt from it on load and on every search.
 */
using Microsoft.Maui.Controls;
using solver.mandi.shared.Models;
using System.Collections.ObjectModel;

namespace solver.mandi.app.ui.Pages
{
    public partial class ItemListPage : ContentPage
    {
        /// <summary>
        /// Searches always filter from this full copy, so clearing FilteredItems never loses data.
        /// </summary>
        ObservableCollection<ItemModel> allItems = new();

        public ObservableCollection<ItemModel> FilteredItems { get; set; } = new();

        public ItemListPage()
        {
            InitializeComponent();
            BindingContext = this;
            // Not awaited, so the page appears first and the list fills once the query finishes.
            LoadItems();
        }

        async void LoadItems()
        {
            var items = await App.Database.GetAllAsync<ItemModel>();
            allItems = new ObservableCollection<ItemModel>(items);

            FilteredItems.Clear();
            foreach (var item in allItems)
                FilteredItems.Add(item);
        }

        void ItemSearchBar_TextChanged(object? sender, TextChangedEventArgs e)
        {
            // Null text becomes an empty keyword, which every name contains, so clearing the bar
            // shows all named items again.
            string keyword = e.NewTextValue?.ToLower() ?? "";

            FilteredItems.Clear();
            // The comparison with true drops items whose ItemName is null.
            foreach (var item in allItems.Where(i => i.ItemName?.ToLower().Contains(keyword) == true))
                FilteredItems.Add(item);
        }

        async void OnAddItemClicked(object? sender, EventArgs e)
        {
            await Navigation.PushAsync(new ItemsPage());
        }

        async void OnEditClicked(object? sender, EventArgs e)
        {
            // Only a Button whose CommandParameter holds an ItemModel opens the editor; other
            // senders do nothing.
            if (sender is Button btn && btn.CommandParameter is ItemModel item)
            {
                await Navigation.PushAsync(new ItemsPage(item));
            }
        }
    }
}
