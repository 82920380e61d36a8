/*
 * Shows one account's sales over a date range, with totals and a PDF export. Accounts are fetched
 * each time the page appears, filtered as the user types, and fixed by tapping a dropdown row.
 * Load works only after an account is picked; it replaces the list and fills the total labels.
 * Print reads those labels and the last loaded list, so it reflects the most recent Load.
 */
using solver.mandi.app.ui.Services;
using solver.mandi.shared.Models;
using System.Collections.ObjectModel;
using System.Linq;

namespace solver.mandi.app.ui.Pages;

public partial class InventoryPage : ContentPage
{
    public ObservableCollection<SaleModel> InventoryItems => _inventoryItems;

    /// <summary>
    /// Refilled on every OnAppearing and empty until that first fetch completes, so focusing the
    /// entry earlier shows no dropdown.
    /// </summary>
    private List<AccountModel> _allAccounts = new();

    private AccountModel? _selectedAccount;

    /// <summary>
    /// Set while OnAccountSelected writes the entry text, so OnAccountTextChanged does not clear
    /// the selection it just made.
    /// </summary>
    private bool _settingAccountText;

    private ObservableCollection<SaleModel> _inventoryItems = new ObservableCollection<SaleModel>();
    public InventoryPage()
    {
        InitializeComponent();
        BindingContext = this;

        // The default range runs from January 1 of the current year to today.
        fromDatePicker.Date = new DateTime(DateTime.Now.Year, 1, 1);
        toDatePicker.Date = DateTime.Now;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        _allAccounts = await App.Database.GetAllAsync<AccountModel>();
    }

    void OnAccountFocused(object sender, FocusEventArgs e)
    {
        accountListView.ItemsSource = _allAccounts;
        accountDropdown.IsVisible = _allAccounts.Any();
    }

    void OnAccountUnfocused(object sender, FocusEventArgs e)
    {
        // Small delay to allow item tap to register before hiding
        Task.Delay(150).ContinueWith(_ =>
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                accountDropdown.IsVisible = false;
            });
        });
    }

    void OnAccountTextChanged(object sender, TextChangedEventArgs e)
    {
        if (_settingAccountText) return;
        // Any typed edit drops the earlier pick, so Load asks for an account again until a row is
        // tapped.
        _selectedAccount = null;
        string filter = e.NewTextValue?.ToLower() ?? "";

        // Matching is a case-insensitive substring test, and accounts with a null name never
        // match. Typing "ram" keeps "Ramesh" and "Param", while an empty filter shows every
        // account.
        var filtered = string.IsNullOrEmpty(filter)
            ? _allAccounts
            : _allAccounts.Where(a => a.AccountName?.ToLower().Contains(filter) == true).ToList();

        accountListView.ItemsSource = filtered;
        accountDropdown.IsVisible = filtered.Any();
    }

    void OnAccountSelected(object sender, EventArgs e)
    {
        if (sender is Frame frame && frame.BindingContext is AccountModel selected)
        {
            _settingAccountText = true;
            _selectedAccount = selected;
            accountEntry.Text = selected.AccountName;
            _settingAccountText = false;
            accountDropdown.IsVisible = false;
            accountEntry.Unfocus();
        }
    }

    async void OnLoadClicked(object sender, EventArgs e)
    {
        if (_selectedAccount == null)
        {
            await DisplayAlert("Select Customer", "Please select an account before loading data.", "OK");
            return;
        }

        var sales = await App.Database.GetAllAsync<SaleModel>();

        var result = sales
            .Where(x => x.AccountID == _selectedAccount.AccountID && x.EntryDate >= fromDatePicker.Date && x.EntryDate.Date <= toDatePicker.Date)
            .ToList();

        // A new collection replaces the old one, so the list's ItemsSource must be pointed at it
        // again.
        _inventoryItems = new ObservableCollection<SaleModel>(result);
        inventoryList.ItemsSource = _inventoryItems;

        // Update totals
        totalNugLabel.Text = result.Sum(x => x.Nug).ToString();
        totalWeightLabel.Text = result.Sum(x => x.Kg).ToString("N2");
        // Each row adds its five charge fields, so charges of 10, 5, 2, 3 and 1 give 21 for that
        // row.
        totalExpLabel.Text = result.Sum(x => x.Commission + x.MarketFees + x.RDF + x.BardanaPerNug + x.LagaPerNug).ToString("N2");
        totalNetAmtLabel.Text = result.Sum(x => x.NetAmount).ToString("N2");
    }

    async void OnPrintClicked(object sender, System.EventArgs e)
    {
        var summaryDict = new Dictionary<string, string>
        {
            {"Total Nug ", totalNugLabel.Text },
            {"Total Kg", totalWeightLabel.Text },
            {"Total Exp.", totalExpLabel.Text },
            {"Total Net Amt.", totalNetAmtLabel.Text }
        };

        // If Load has not run, this prints the empty collection created with the page, and the
        // account name in the title is blank.
        await PdfHelper.GeneratePdfFromList(_inventoryItems, $"Bill - {_selectedAccount?.AccountName} ( From {fromDatePicker.Date:dd-MM-yy} To {toDatePicker.Date:dd-MM-yy} )", "Bill.pdf",
            new List<string> { "EntryDate", "ItemName", "Nug", "Kg", "Price", "Per", "Exp", "NetAmount" }, summaryDict);
    }
}
