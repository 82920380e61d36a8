/*
 * A page for entering, editing, deleting and printing receipts against accounts. OnAppearing
 * caches every account and, when a receipt was passed to the constructor, fills the form from it
 * and shows the modify row. Typing in the account entry filters that cache into a dropdown, and
 * tapping an item sets _selectedAccount, which saving requires. SaveReceiptAsync writes the
 * receipt, replaces its credit row in CustomerLedger and recomputes closing balances; both save
 * handlers call it and then clear the form. _settingAccountText stops text set by code from
 * clearing the selection.
 */
using solver.mandi.app.ui.Services;
using solver.mandi.shared.Models;
using System.Text;

namespace solver.mandi.app.ui.Pages;

public partial class ReceiptPage : ContentPage
{
    private List<AccountModel> _allAccounts = new();
    private AccountModel? _selectedAccount;
    private ReceiptModel? _editingReceipt;
    /// <summary>
    /// Set to true around writes to accountEntry.Text made by code, so OnAccountTextChanged returns
    /// early and keeps _selectedAccount.
    /// </summary>
    private bool _settingAccountText;
    public ReceiptPage(ReceiptModel? receiptToEdit = null)
    {
        InitializeComponent();
        _editingReceipt = receiptToEdit;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // The account list is reloaded every time the page appears, so the filter sees accounts
        // added elsewhere.
        _allAccounts = await App.Database.GetAllAsync<AccountModel>();

        if (_editingReceipt != null)
        {
            datePicker.Date = _editingReceipt.EntryDate ?? DateTime.Today;
            _settingAccountText = true;
            accountEntry.Text = _editingReceipt.AccountName;
            _settingAccountText = false;
            accountDropdown.IsVisible = false;
            amountEntry.Text = _editingReceipt.Amount.ToString("0.00");
            narrationEditor.Text = _editingReceipt.ShortNarration;
            // The account is matched by AccountID in the fresh list. If none matches,
            // _selectedAccount stays null and saving asks for an account again.
            _selectedAccount = _allAccounts.FirstOrDefault(c => c.AccountID == _editingReceipt.AccountID);
            modifyActionsRow.IsVisible = true;
        }
    }

    private void OnAccountFocused(object sender, FocusEventArgs e)
    {
        accountListView.ItemsSource = _allAccounts;
        accountDropdown.IsVisible = _allAccounts.Any();
    }

    private void OnAccountUnfocused(object sender, FocusEventArgs e)
    {
        // Hiding waits 150 ms so a tap on a dropdown item can still reach OnAccountSelected. The
        // continuation may run off the UI thread, so the visibility change is sent back to the
        // main thread.
        _ = Task.Delay(150).ContinueWith(_ => MainThread.BeginInvokeOnMainThread(() => accountDropdown.IsVisible = false));
    }

    private void OnAccountTextChanged(object sender, TextChangedEventArgs e)
    {
        if (_settingAccountText) return;
        // Any typed change drops the selection, so the user must pick from the list again before
        // saving.
        _selectedAccount = null;
        balanceLabel.IsVisible = false;
        // Matching is a case-insensitive substring test. For example, "ram" matches "Ramesh" and
        // "Sriram". An empty filter shows all accounts, and accounts with a null name never match
        // a non-empty filter.
        var filter = e.NewTextValue?.ToLower() ?? "";
        var filtered = string.IsNullOrEmpty(filter)
            ? _allAccounts
            : _allAccounts.Where(a => a.AccountName?.ToLower().Contains(filter) == true).ToList();
        accountListView.ItemsSource = filtered;
        accountDropdown.IsVisible = filtered.Any();
    }

    private void OnAccountSelected(object sender, EventArgs e)
    {
        // Dropdown items are Frames bound to an AccountModel. Taps from any other sender are
        // ignored.
        if (sender is Frame frame &&
            frame.BindingContext is AccountModel selected)
        {
            _settingAccountText = true;
            _selectedAccount = selected;
            accountEntry.Text = selected.AccountName;
            _settingAccountText = false;
            accountDropdown.IsVisible = false;
            accountEntry.Unfocus();
            balanceLabel.Text = selected.LedgerBalanceDisplay;
            balanceLabel.TextColor = Color.FromArgb(selected.LedgerColorHex);
            balanceLabel.IsVisible = true;
        }
    }

    private async Task<bool> SaveReceiptAsync()
    {
        if (_selectedAccount == null || string.IsNullOrWhiteSpace(amountEntry.Text))
        {
            await DisplayAlert("Validation", "Please select an account and enter amount.", "OK"); return false;
        }
        // A non-numeric entry such as "12a" is rejected here, before anything is written.
        if (!double.TryParse(amountEntry.Text, out double amount))
        {
            await DisplayAlert("Error", "Amount must be numeric.", "OK"); return false;
        }

        // Captured before the receipt is overwritten, so that when an edit moves the receipt to
        // another account, the old account's balance can also be recomputed below.
        var oldAccountId = _editingReceipt?.AccountID;
        // When editing, the same object is reused, so the save targets the existing row instead of
        // adding a new one.
        var receipt = _editingReceipt ?? new ReceiptModel();
        receipt.EntryDate = datePicker.Date;
        receipt.AccountName = _selectedAccount.AccountName;
        receipt.AccountID = _selectedAccount.AccountID;
        receipt.Amount = amount;
        receipt.ShortNarration = narrationEditor.Text;

        await App.Database.SaveAsync(receipt);
        if (receipt.Id != 0)
        {
            // Existing Receipt ledger rows for this receipt are deleted first, so an edit replaces
            // the credit entry rather than duplicating it.
            await App.Database.QueryAsync<CustomerLedgerModel>("DELETE FROM CustomerLedger WHERE particulars = 'Receipt' AND MainID = ?", receipt.Id);
            // The receipt is recorded as a credit only. For example, an amount of 1500 gives cr
            // "1500.00" and dr "0.00".
            var ledger = new CustomerLedgerModel
            {
                EntryDate = receipt.EntryDate,
                AccountID = receipt.AccountID,
                AccountName = receipt.AccountName,
                ShortNarration = receipt.ShortNarration,
                particulars = "Receipt",
                dr = "0.00",
                cr = amount.ToString("0.00"),
                MainID = receipt.Id
            };
            await App.Database.SaveAsync(ledger);
        }
        await App.Database.UpdateLedgerClosingBalanceAsync(_selectedAccount.AccountID);
        // For example, if a receipt moves from account 4 to account 7, account 7 is recomputed
        // above and account 4 is recomputed here.
        if (oldAccountId != null && oldAccountId != receipt.AccountID)
            await App.Database.UpdateLedgerClosingBalanceAsync(oldAccountId.Value);

        return true;
    }
    private async void OnSaveClicked(object sender, EventArgs e)
    {
        if (!await SaveReceiptAsync())
            return;

        // _editingReceipt is still set at this point because ClearForm runs afterwards, so the
        // message can tell a new receipt from an update.
        await DisplayAlert("Success", _editingReceipt == null ? "Receipt saved." : "Receipt updated.", "OK");
        ClearForm();
    }

    private async void OnSaveandPrintClicked(object sender, EventArgs e)
    {
        // The slip prints the amount exactly as typed, for example "1500" rather than "1500.00".
        var selectedAccount = _selectedAccount;
        var amount = amountEntry.Text;
        var narration = narrationEditor.Text;
        if (selectedAccount == null)
        {
            await DisplayAlert("Validation", "Please select an account.", "OK");
            return;
        }
        if (!await SaveReceiptAsync())
            return;

        // Get shop details
        var settings = (await App.Database.GetAllAsync<SettingsModel>())
            .FirstOrDefault();
        string shopName = "";
        if (settings != null)
        {
            // Only the first settings row is used. With no settings row, the header line stays
            // empty.
            shopName = settings.CompanyName +", "+ settings.City +" \n "+ settings.MobileNumber + " \n";
        }
        // Compose receipt data for printing
        var printData = GetPrintData(
            shopName,
            selectedAccount.AccountName ?? string.Empty,
            selectedAccount.Phone ?? string.Empty,
            selectedAccount.City ?? string.Empty,
            amount ?? string.Empty,
            narration ?? string.Empty);

        // Print receipt
        await PrintReceiptAsync(printData);
        // The form is cleared even if printing failed, since the receipt is already saved.
        ClearForm();
    }

    private string GetPrintData(string companyName, string customerName, string mobile, string area, string amount, string narration)
    {
        // ESC/POS commands
        byte[] boldOn = new byte[] { 27, 69, 1 };
        byte[] boldOff = new byte[] { 27, 69, 0 };
        StringBuilder myReceiptData = new StringBuilder();
        myReceiptData.Append("--------------------------------\n");
        myReceiptData.Append(companyName);
        myReceiptData.Append("\n");   
        myReceiptData.Append("--------------------------------\n");
        myReceiptData.Append("RECEIPT SLIP\n");
        myReceiptData.Append("--------------------------------\n");
        myReceiptData.Append($"Date   : {datePicker.Date:dd-MM-yyyy}\n");      
        myReceiptData.Append("Received with Thanks From\n");
        // The bold-control bytes are all below 128, so the ASCII round trip leaves them unchanged
        // and they sit inline around the customer name.
        myReceiptData.Append(Encoding.ASCII.GetString(boldOn));
        myReceiptData.Append($"{customerName}\n");
        myReceiptData.Append(Encoding.ASCII.GetString(boldOff));
        myReceiptData.Append($"{area}  {mobile}\n");    
        myReceiptData.Append("--------------------------------\n");
        myReceiptData.Append("Amount :  ");
        myReceiptData.Append($"{amount}\n");         
        myReceiptData.Append("--------------------------------\n");
        myReceiptData.Append($"{narration}\n");       
        myReceiptData.Append("--------------------------------\n");
        myReceiptData.Append("\n\n");
        return myReceiptData.ToString();
    }

    private async Task PrintReceiptAsync(string myReceiptData)
    {
        try
        {
            // A new printer service is created for each print. A failed initialisation, a failed
            // print or any exception each ends in an alert rather than a crash.
            var printerService = new BluetoothPrinterService();
            bool isInitialized = await printerService.InitializePrinterAsync();

            if (isInitialized)
            {
                bool success = await printerService.PrintReceiptAsync(myReceiptData);

                if (!success)
                {
                    await DisplayAlert("Error", "Bluetooth print failed. Please retry.", "OK");
                }
            }
            else
            {
                await DisplayAlert("Error", "Could not connect to a suitable Bluetooth printer. Please ensure a printer is paired.", "OK");
            }
        }
        catch (Exception)
        {
            await DisplayAlert("Error", "Printing encountered an unexpected error.", "OK");
        }
    }

    private void ClearForm()
    {
        datePicker.Date = DateTime.Today;
        accountEntry.Text = "";
        amountEntry.Text = "";
        narrationEditor.Text = "";
        _selectedAccount = null;
        balanceLabel.IsVisible = false;
        accountDropdown.IsVisible = false;
        accountEntry.Unfocus();
        // With _editingReceipt cleared, the next save inserts a new receipt.
        _editingReceipt = null;
    }

    private async void OnDeleteEntryClicked(object sender, EventArgs e)
    {
        // Only receipts that are already saved can be deleted.
        if (_editingReceipt == null || _editingReceipt.Id == 0) return;
        bool confirmed = await DisplayAlert("Delete", "Delete this receipt entry?", "Delete", "Cancel");
        if (!confirmed) return;
        // Ledger rows are removed first, then the receipt, and then the account's balance is
        // recomputed without them. The page closes afterwards.
        await App.Database.QueryAsync<CustomerLedgerModel>("DELETE FROM CustomerLedger WHERE particulars='Receipt' AND MainID=?", _editingReceipt.Id);
        await App.Database.DeleteAsync(_editingReceipt);
        await App.Database.UpdateLedgerClosingBalanceAsync(_editingReceipt.AccountID);
        await DisplayAlert("Deleted", "Receipt entry deleted.", "OK");
        await Navigation.PopAsync();
    }
}
