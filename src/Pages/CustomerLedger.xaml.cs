/*
 * Shows one customer's ledger between two dates. The account comes from a filterable dropdown, or
 * from PreSelectAccount before navigation. LoadLedgerAsync reads ledger rows from App.Database and
 * derives an opening balance from the account's ledgerbalance plus entries before the from-date.
 * It lists and totals the in-range rows and shows the closing balance in labels. Row buttons open
 * or delete the Sale, Receipt or Payment record behind an entry; deleting also removes the ledger
 * row and reloads. Print reuses _ledgerItems and the label texts, so it reflects the last load.
 */
using System.Collections.ObjectModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using solver.mandi.shared.Models;
using solver.mandi.app.ui.Services;

namespace solver.mandi.app.ui.Pages;

public partial class CustomerLedger : ContentPage
{
    /// <summary>
    /// Set only by picking from the dropdown or by preselection; any typed change clears it, so
    /// Load needs an explicit pick.
    /// </summary>
    private AccountModel? _selectedAccount;
    /// <summary>
    /// Cleared once used, so a later OnAppearing, such as on returning from an edit page, keeps the
    /// user's dates and selection.
    /// </summary>
    private AccountModel? _preSelectedAccount; // Store the account to be pre-selected on OnAppearing
    private ObservableCollection<CustomerLedgerModel> _ledgerItems = new();
    private List<AccountModel> _allAccounts = new();
    /// <summary>
    /// Without this, writing accountEntry.Text from code would run OnAccountTextChanged, clearing
    /// _selectedAccount and reopening the dropdown.
    /// </summary>
    private bool _settingAccountText = false; // Guard flag to prevent autocomplete trigger

    public CustomerLedger()
    {
        InitializeComponent();
        // The default range runs from one month ago to today.
        fromDatePicker.Date = DateTime.Today.AddMonths(-1);
        toDatePicker.Date = DateTime.Today;
    }

    /// <summary>
    /// Call this before navigating to CustomerLedger to pre-load an account's ledger.
    /// The account will be auto-populated and the ledger loaded when the page appears.
    /// </summary>
    public void PreSelectAccount(AccountModel account)
    {
        // Only stored here; the lookup, date reset and load happen in OnAppearing.
        _preSelectedAccount = account;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Always reload accounts in case a new account was created since last visit
        _allAccounts = await App.Database.GetAllAsync<AccountModel>();

        // Check if an account was pre-selected before navigating here
        if (_preSelectedAccount != null)
        {
            // Prefers the freshly loaded copy so ledgerbalance is current; if no stored account
            // has that ID, the passed instance is used as it is.
            var account = _allAccounts.FirstOrDefault(a => a.AccountID == _preSelectedAccount.AccountID)
                          ?? _preSelectedAccount;
            _selectedAccount = account;
            _preSelectedAccount = null;

            _settingAccountText = true;
            accountEntry.Text = account.AccountName;
            _settingAccountText = false;
            accountDropdown.IsVisible = false;

            // Set wide date range so ALL transactions (sales and receipts) are shown
            fromDatePicker.Date = new DateTime(2000, 1, 1);
            toDatePicker.Date = DateTime.Today;

            // Only the preselection path loads automatically; otherwise the page waits for Load.
            await LoadLedgerAsync(account);
        }
    }

    /// <summary>
    /// Focus shows the full list whatever text is already typed.
    /// </summary>
    private void OnAccountFocused(object? sender, FocusEventArgs e)
    {
        accountListView.ItemsSource = _allAccounts; // Always show all accounts
        accountDropdown.IsVisible = _allAccounts.Any();
    }

    private void OnAccountUnfocused(object? sender, FocusEventArgs e)
    {
        // The 150 ms delay lets a tap on a dropdown item reach OnAccountSelected before the list
        // hides; ContinueWith runs off the UI thread, so the hide is marshalled back.
        Task.Delay(150).ContinueWith(_ =>
            MainThread.BeginInvokeOnMainThread(() => accountDropdown.IsVisible = false));
    }

    private void OnAccountTextChanged(object? sender, TextChangedEventArgs e)
    {
        if (_settingAccountText) return; // Ignore programmatic text sets
        _selectedAccount = null;
        // Case-insensitive substring match: "ram" matches "Sita Ram"; accounts with a null name
        // never match a non-empty filter.
        var filter = e.NewTextValue?.ToLower() ?? "";
        var filtered = string.IsNullOrEmpty(filter)
            ? _allAccounts
            : _allAccounts.Where(a => a.AccountName?.ToLower().Contains(filter) == true).ToList();
        accountListView.ItemsSource = filtered;
        accountDropdown.IsVisible = filtered.Any();
    }

    private void OnAccountSelected(object? sender, EventArgs e)
    {
        // The sender is the tapped Frame from the item template, whose BindingContext is the
        // account row.
        if (sender is Frame frame && frame.BindingContext is AccountModel selected)
        {
            _settingAccountText = true;
            _selectedAccount = selected;
            accountEntry.Text = selected.AccountName;
            _settingAccountText = false;
            accountDropdown.IsVisible = false;
            // Unfocusing also fires OnAccountUnfocused, which hides the already hidden dropdown
            // again.
            accountEntry.Unfocus();
        }
    }

    private async void OnLoadClicked(object sender, EventArgs e)
    {
        if (_selectedAccount == null)
        {
            await DisplayAlert("Warning", "Please select a customer.", "OK");
            return;
        }

        await LoadLedgerAsync(_selectedAccount);
    }

    private async Task LoadLedgerAsync(AccountModel selectedAccount)
    {
        try
        {
            // Unbind and clear the CollectionView BEFORE updating
            ledgerList.ItemsSource = null;
            _ledgerItems.Clear();

            // Every ledger row is read and filtered in memory by account and date.
            var allLedger = await App.Database.GetAllAsync<CustomerLedgerModel>();
            var fromDate = fromDatePicker.Date;
            // Rows with a null EntryDate fail both date tests and appear in neither opening nor
            // range. The upper bound compares only the date part, so anything on the to-day is
            // included.
            var toDate = toDatePicker.Date;

            // Calculate Opening Balance (before FromDate)
            var openingEntries = allLedger
                .Where(x => x.AccountID == selectedAccount.AccountID && x.EntryDate < fromDate)
                .ToList();

            // dr and cr are strings; empty or unparseable values add nothing.
            double openingDrTotal = 0, openingCrTotal = 0;
            foreach (var e in openingEntries)
            {
                if (double.TryParse(e.dr, out var drVal)) openingDrTotal += drVal;
                if (double.TryParse(e.cr, out var crVal)) openingCrTotal += crVal;
            }

            // The account's stored ledgerbalance is the starting point, null counting as 0; Dr is
            // positive and Cr negative.
            double accountOpeningBal = selectedAccount.ledgerbalance ?? 0;
            double openingDrCrDiff = openingDrTotal - openingCrTotal;
            // Example: ledgerbalance 500, earlier Dr 1200 and Cr 300 give 500 + 900 = 1400, shown
            // as "1,400.00 Dr.".
            double netOpeningBal = accountOpeningBal + openingDrCrDiff;

            string openingBalDisplay;
            // A zero balance is labelled Dr.
            if (netOpeningBal >= 0)
                openingBalDisplay = $"{Math.Abs(netOpeningBal):N2} Dr.";
            else
                openingBalDisplay = $"{Math.Abs(netOpeningBal):N2} Cr.";

            openingBalanceLabel.Text = openingBalDisplay;

            // Load Data in Range
            var rangeEntries = allLedger
                .Where(x => x.AccountID == selectedAccount.AccountID && x.EntryDate >= fromDate && x.EntryDate?.Date <= toDate)
                .OrderBy(x => x.EntryDate)
                .ToList();

            // These totals cover only the rows listed for the range.
            double drTotal = 0, crTotal = 0;
            foreach (var item in rangeEntries)
            {
                _ledgerItems.Add(item);
                if (double.TryParse(item.dr, out var drVal)) drTotal += drVal;
                if (double.TryParse(item.cr, out var crVal)) crTotal += crVal;
            }

            // Rebind after updating
            ledgerList.ItemsSource = _ledgerItems;

            // OnPrintClicked reads these label texts back for the PDF footer.
            drTotalLabel.Text = $"₹{drTotal:N2}";
            crTotalLabel.Text = $"₹{crTotal:N2}";
            
            // Closing Balance
            double closingBal = netOpeningBal + drTotal - crTotal;
            // Closing = opening + Dr − Cr; for example 1400 + 2000 − 3500 = −100 gives "100.00
            // Cr.".
            string closingBalDisplay;
            if (closingBal >= 0)
                closingBalDisplay = $"{Math.Abs(closingBal):N2} Dr.";
            else
                closingBalDisplay = $"{Math.Abs(closingBal):N2} Cr.";
                
            closingBalanceLabel.Text = closingBalDisplay;
        }
        catch (Exception ex)
        {
            // The list may be left empty here, because ItemsSource was cleared before the failing
            // step.
            await DisplayAlert("Error", "Failed to load ledger: " + ex.Message, "OK");
        }
    }

    private async void OnLedgerEditClicked(object sender, EventArgs e)
    {
        if (sender is Button btn && btn.CommandParameter is CustomerLedgerModel entry)
        {
            // The match on particulars is exact and case-sensitive. MainID is used as the source
            // record's Id; if no record is found, nothing happens.
            switch (entry.particulars)
            {
                case "Sale":
                    var sales = await App.Database.QueryAsync<SaleModel>("SELECT * FROM Sale WHERE Id = ?", entry.MainID);
                    var sale = sales?.FirstOrDefault();
                    if (sale != null)
                        await Navigation.PushAsync(new SalePage(sale));
                    break;
                case "Receipt":
                    var receipts = await App.Database.QueryAsync<ReceiptModel>("SELECT * FROM Receipt WHERE Id = ?", entry.MainID);
                    var receipt = receipts?.FirstOrDefault();
                    if (receipt != null)
                        await Navigation.PushAsync(new ReceiptPage(receipt));
                    break;
                case "Payment":
                    var payments = await App.Database.QueryAsync<PaymentModel>("SELECT * FROM Payment WHERE Id = ?", entry.MainID);
                    var payment = payments?.FirstOrDefault();
                    if (payment != null)
                        await Navigation.PushAsync(new PaymentPage(payment));
                    break;
                default:
                    await DisplayAlert("Info", "This entry type cannot be edited.", "OK");
                    break;
            }
        }
    }

    private async void OnLedgerDeleteClicked(object sender, EventArgs e)
    {
        if (sender is Button btn && btn.CommandParameter is CustomerLedgerModel entry)
        {
            // Deletion proceeds only if the user confirms.
            var confirm = await DisplayAlert("Delete", $"Delete this {entry.particulars} entry?", "Delete", "Cancel");
            if (!confirm) return;

            // Find and delete the actual entry
            switch (entry.particulars)
            {
                // The source record is removed first when found; other particulars skip straight
                // to removing the ledger row.
                case "Sale":
                    var sales = await App.Database.QueryAsync<SaleModel>("SELECT * FROM Sale WHERE Id = ?", entry.MainID);
                    var sale = sales?.FirstOrDefault();
                    if (sale != null)
                        await App.Database.DeleteAsync(sale);
                    break;
                case "Receipt":
                    var receipts = await App.Database.QueryAsync<ReceiptModel>("SELECT * FROM Receipt WHERE Id = ?", entry.MainID);
                    var receipt = receipts?.FirstOrDefault();
                    if (receipt != null)
                        await App.Database.DeleteAsync(receipt);
                    break;
                case "Payment":
                    var payments = await App.Database.QueryAsync<PaymentModel>("SELECT * FROM Payment WHERE Id = ?", entry.MainID);
                    var payment = payments?.FirstOrDefault();
                    if (payment != null)
                        await App.Database.DeleteAsync(payment);
                    break;
            }

            // Delete the ledger entry
            await App.Database.DeleteAsync(entry);
            // Recomputes the stored balance for the entry's account after the row is gone. The
            // list reloads only if an account is still selected.
            await App.Database.UpdateLedgerClosingBalanceAsync(entry.AccountID);

            // Refresh the ledger
            if (_selectedAccount != null)
                await LoadLedgerAsync(_selectedAccount);
        }
    }

    private async void OnPrintClicked(object sender, EventArgs e)
    {
        // The title uses "Unknown" when no account is selected.
        var accountName = _selectedAccount?.AccountName ?? "Unknown";
        // These headings go to PdfHelper together with the current ledger rows.
        var columnHeadings = new List<string>
        {
            "EntryDate", "particulars", "ShortNarration", "Amt"
        };

        // Copies whatever the labels currently show, including placeholder text if nothing has
        // been loaded.
        var footer = new Dictionary<string, string>
        {
            { "Op.", openingBalanceLabel.Text },
            { "Dr.", drTotalLabel.Text },
            { "Cr.", crTotalLabel.Text },
            { "Cl.", closingBalanceLabel.Text }
        };

        // The title carries the picker dates in dd-MM-yy form, and the output name is Ledger.pdf.
        await PdfHelper.GeneratePdfFromList(_ledgerItems, $"Ledger - {accountName} ( From {fromDatePicker.Date:dd-MM-yy} To {toDatePicker.Date:dd-MM-yy} )", "Ledger.pdf", columnHeadings, footer);
    }
}
