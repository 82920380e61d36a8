/*
 * Lists customer accounts from the app database, filters them live by search text, and opens edit,
 * ledger or sale pages for a chosen account. Each appearance reloads every account into a master
 * collection, copies it into the bound filtered collection, then reapplies any search text already
 * entered. Filtering clears and refills the filtered collection from the master one.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Maui.Controls;
using solver.mandi.shared.Models;

namespace solver.mandi.app.ui.Pages;

public partial class CustomerListPage : ContentPage
{
    /// <summary>
    /// Master copy of the loaded accounts; it is replaced on each load and is not bound to the
    /// view.
    /// </summary>
    private ObservableCollection<AccountModel> allCustomers = new();
    public ObservableCollection<AccountModel> FilteredCustomers { get; set; } = new();

    public CustomerListPage()
    {
        InitializeComponent();
        BindingContext = this;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Reloading on every appearance means changes made on pushed pages show up after
        // navigating back.
        LoadCustomers();
    }

    private async void LoadCustomers()
    {
        var loaded = await App.Database.GetAllAsync<AccountModel>();
        allCustomers = new ObservableCollection<AccountModel>(loaded);
        FilteredCustomers.Clear();
        foreach (var c in allCustomers)
            FilteredCustomers.Add(c);
        // Without this replay, the list would show every account while the search bar still holds
        // earlier text.
        if (!string.IsNullOrEmpty(CustomerSearchBar.Text))
            CustomerSearchBar_TextChanged(CustomerSearchBar, new TextChangedEventArgs("", CustomerSearchBar.Text));
    }

    private void CustomerSearchBar_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Matching is a case-insensitive substring test on name, phone or area; an empty keyword
        // matches every account, and null fields never match.
        var keyword = e.NewTextValue?.ToLower() ?? "";
        FilteredCustomers.Clear();
        foreach (var c in allCustomers.Where(c =>
            (c.AccountName?.ToLower().Contains(keyword) ?? false) ||
            (c.Phone?.ToLower().Contains(keyword) ?? false) ||
            (c.area?.ToLower().Contains(keyword) ?? false)))
        {
            FilteredCustomers.Add(c);
        }
    }

    private async void OnEditClicked(object sender, EventArgs e)
    {
        if (sender is Button btn &&
            btn.CommandParameter is AccountModel account)
        {
            await Navigation.PushAsync(new CustomerPage(account));
        }
    }

    private async void OnViewLedgerClicked(object sender, EventArgs e)
    {
        if (sender is Button btn && btn.CommandParameter is AccountModel account)
        {
            var ledger = new CustomerLedger();
            ledger.PreSelectAccount(account);      // <-- set selection before showing
            await Navigation.PushAsync(ledger);
        }
    }

    private async void OnNewSaleClicked(object sender, EventArgs e)
    {
        if (sender is Button btn && btn.CommandParameter is AccountModel account)
        {
            var salePage = new SalePage();
            salePage.PreSelectAccount(account);   // Auto-set Customer
            await Navigation.PushAsync(salePage);
        }
    }

    private async void OnAddCustomerClicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new CustomerPage());
    }

    private async void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var account = e.CurrentSelection.FirstOrDefault() as AccountModel;
        if (account != null)
        {
            await Navigation.PushAsync(new CustomerPage(account));
            ((CollectionView)sender).SelectedItem = null;
        }
    }
}
