/*
 * Runs a page for recording crate issues to an account, and for editing or deleting one. Each time
 * the page appears it loads accounts and crate types from the database. It then either fills the
 * form from the receipt passed to the constructor or clears it. Saving reverses the receipt's
 * previous quantity on the account's crate balance, stores the receipt, then adds the new
 * quantity. Save-and-print then formats a text slip and sends it to a Bluetooth printer. The
 * picker, `crateTypeMap` and `_selectedAccount` are shared state that save reads, so a type must
 * be loaded and an account picked before saving.
 */
using solver.mandi.shared.Models;

namespace solver.mandi.app.ui.Pages;

public partial class CrateIssuePage : ContentPage
{
   
    private List<AccountModel> _allAccounts = new List<AccountModel>();
    private AccountModel? _selectedAccount;
    /// <summary>
    /// Null means a new entry; `ClearForm` resets it to null, so after a clear the next save
    /// creates a new receipt.
    /// </summary>
    private CrateReceiptModel? _editingReceipt;
    public CrateIssuePage(CrateReceiptModel? receipt = null)
    {
        InitializeComponent();
        _editingReceipt = receipt;
    }

    /// <summary>
    /// Maps each crate type name shown in the picker to its ID, so save can turn the picked name
    /// into `CrateTypeID`; a repeated name keeps the last ID loaded.
    /// </summary>
    private Dictionary<string, double> crateTypeMap = new();

    /// <summary>
    /// Runs on every appearance, so returning to the page reloads lists and either repopulates the
    /// edited receipt or empties the form.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        _allAccounts = (await App.Database.GetAllAsync<AccountModel>());
        accountListView.ItemsSource = _allAccounts;

        // Crate types must be loaded before `PopulateForm`, which looks up the receipt's type name
        // among the picker items.
        await LoadCrateTypeAsync();

        if (_editingReceipt != null)
        {
            PopulateForm(_editingReceipt);
            modifyActionsRow.IsVisible = true;
        }
        else
        {
            ClearForm();
        }
    }

    private async Task LoadCrateTypeAsync()
    {
        var types = await App.Database.GetAllAsync<CrateTypeModel>();

        // Both the picker and the map are cleared first so repeated appearances do not add
        // duplicate items.
        crateTypePicker.Items.Clear();
        crateTypeMap.Clear();

        foreach (var v in types)
        {
            crateTypeMap[v.CrateTypeName] = v.CrateTypeID;
            crateTypePicker.Items.Add(v.CrateTypeName);
        }
    }

    private void PopulateForm(CrateReceiptModel receipt)
    {
        datePicker.Date = receipt.EntryDate ?? DateTime.Today;
        // Matches by ID against the freshly loaded list; if the account is gone, the selection is
        // null and save will ask for an account.
        _selectedAccount = _allAccounts.FirstOrDefault(x => x.AccountID == receipt.AccountID);
        accountEntry.Text = _selectedAccount?.AccountName ?? "";
        // IndexOf gives -1 when the stored name is no longer a crate type, which leaves the picker
        // with nothing selected.
        crateTypePicker.SelectedIndex = crateTypePicker.Items.IndexOf(receipt.CrateTypeName);
        CrateQtyEntry.Text = receipt.CrateQty.ToString();
        remarksEditor.Text = receipt.CrateRemarks ?? "";
    }

    private void ClearForm()
    {
        datePicker.Date = DateTime.Today;
        accountEntry.Text = "";
        _selectedAccount = null;
        crateTypePicker.SelectedIndex = -1;
        CrateQtyEntry.Text = "";
        remarksEditor.Text = "";
        accountPopup.IsVisible = false;
        accountListView.SelectedItem = null;
        _editingReceipt = null;
    }

    private void OnAccountEntryTapped(object sender, EventArgs e)
    {
        accountPopup.IsVisible = true;
        accountSearchBar.Text = "";
        accountSearchBar.Focus();
        // Resets the list to every account, since a previous search may have left it filtered.
        accountListView.ItemsSource = _allAccounts;
    }

    private void OnSearchTextChanged(object sender, TextChangedEventArgs e)
    {
        // Both the filter and each name are lowercased, so "rm" matches "North Farm"; an empty
        // filter matches every account.
        string filter = e.NewTextValue?.ToLower() ?? "";

        accountListView.ItemsSource =
            _allAccounts?
                .Where(a => (a.AccountName ?? "").ToLower().Contains(filter))
                .ToList()
            ?? new List<AccountModel>();
    }

    private void OnAccountSelected(object? sender, SelectionChangedEventArgs e)
    {
        // If the selection is not an AccountModel, or nothing is selected, the earlier account is
        // replaced by null while the entry text keeps the old name.
        _selectedAccount = e.CurrentSelection?.FirstOrDefault() as AccountModel;
        if (_selectedAccount != null)
        {
            accountEntry.Text = _selectedAccount.AccountName;
        }

        accountPopup.IsVisible = false;
        accountEntry.Unfocus();
    }


    /// <summary>
    /// Save-and-print checks the account and type before saving, reads the field values before the
    /// save, and prints only when the save succeeds. It clears the form even when printing fails,
    /// because the print errors are reported inside `PrintReceiptAsync`.
    /// </summary>
    async void OnSaveandPrintClicked(object? sender, EventArgs e)
    {
        var selectedAccount = _selectedAccount;
        var selectedCrateType = crateTypePicker.SelectedItem?.ToString();
        var crateQty = CrateQtyEntry.Text;
        var narration = remarksEditor.Text;

        if (selectedAccount == null)
        {
            await DisplayAlert("Validation", "Please select an account.", "OK");
            return;
        }
        if (string.IsNullOrWhiteSpace(selectedCrateType))
        {
            await DisplayAlert("Validation", "Please select crate marka.", "OK");
            return;
        }
        var ok = await SaveCrateIssueAsync();
        if (!ok)
            return;

        // Loading company details for printing
        var settings = (await App.Database.GetAllAsync<SettingsModel>()).FirstOrDefault();
        string heading = "";
        if (settings != null)
        {
            // Produces "Company, City" and the mobile number on separate lines; with no settings
            // row the heading stays empty.
            heading = $"{settings.CompanyName ?? ""}, {settings.City ?? ""} \n {settings.MobileNumber ?? ""} \n";
        }

        string receiptData = GetPrintData(
            heading,
            selectedAccount.AccountName ?? string.Empty,
            selectedAccount.Phone ?? string.Empty,
            selectedAccount.City ?? string.Empty,
            selectedCrateType, crateQty ?? string.Empty, narration ?? string.Empty);

        await PrintReceiptAsync(receiptData);
        ClearForm();
    }



    /// <summary>
    /// Builds a fixed-layout slip with 32-dash separator lines, stamped with the current date as
    /// day-month-year and a 12-hour time with AM/PM.
    /// </summary>
    private String GetPrintData(string companyName, string customerName, string mobile, string area, string marka, string qty, string narration)
    {
        const int BOLD_ON = 1;
        const int BOLD_OFF = 0;
        byte[] BOLD_ON_CMD = { 0x1B, 0x45, BOLD_ON };
        byte[] BOLD_OFF_CMD = { 0x1B, 0x45, BOLD_OFF };

        var sb = new System.Text.StringBuilder();

        sb.Append("--------------------------------\n");
        sb.Append(companyName);
        sb.Append("\n");
        sb.Append("--------------------------------\n");
        sb.Append("CRATE ISSUE SLIP\n");
        sb.Append("--------------------------------\n");
        sb.Append($"Date   : {DateTime.Now.ToString("dd-MM-yyyy")}\n");
        sb.Append($"Time   : {DateTime.Now.ToString("hh:mm:ss tt")}\n");
        // Each byte array is turned into a string through ASCII and placed just before and just
        // after the customer name line; all of its bytes are below 0x80, so they pass through
        // unchanged.
        sb.Append(System.Text.Encoding.ASCII.GetString(BOLD_ON_CMD));
        sb.Append($"{customerName}\n");
        sb.Append(System.Text.Encoding.ASCII.GetString(BOLD_OFF_CMD));
        sb.Append($"{area}  {mobile}\n");
        sb.Append("--------------------------------\n");
        sb.Append($"Marka      :  ");
        sb.Append($"{marka}\n");
        sb.Append($"Issue Qty :  ");
        sb.Append($"{qty}\n");
        sb.Append("--------------------------------\n");
        sb.Append($"{narration}\n");
        sb.Append("--------------------------------\n");
        sb.Append("\n\n");
        return sb.ToString();
    }

    /// <summary>
    /// A new printer service is created per print; connection failure, a failed print and any
    /// exception each show a different alert.
    /// </summary>
    private async Task PrintReceiptAsync(string myReceiptData)
    {
        try
        {
            var printerService = new solver.mandi.app.ui.Services.BluetoothPrinterService();
            if (await printerService.InitializePrinterAsync())
            {
                var ok = await printerService.PrintReceiptAsync(myReceiptData);
                if (!ok)
                {
                    await DisplayAlert("Error", "Bluetooth print failed. Please retry.", "OK");
                    return;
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

    private async void OnSaveClicked(object? sender, EventArgs e)
    {
        var saved = await SaveCrateIssueAsync();
        if (!saved)
            return;

        await DisplayAlert("Saved", "Crate Issue saved successfully.", "OK");

        // Opened as an edit from another page, the page goes back after saving; as the root page
        // it clears for the next entry.
        if (Navigation.NavigationStack.Count > 1)
        {
            await Navigation.PopAsync();
            return;
        }

        ClearForm();
    }


    private async void OnDeleteEntryClicked(object? sender, EventArgs e)
    {
        // An Id of 0 is taken to mean the receipt was never stored, so there is nothing to delete.
        if (_editingReceipt == null || _editingReceipt.Id == 0)
            return;

        var confirm = await DisplayAlert("Delete", "Delete this crate issue entry?", "Delete", "Cancel");
        if (!confirm)
            return;

        // Removes the receipt's stored quantity from the account balance before the row is
        // deleted, treating a null balance as 0.
        await App.Database.QueryAsync<AccountModel>("UPDATE Account SET cratebalance = IFNULL(cratebalance, 0) - ? WHERE AccountID = ?", _editingReceipt.CrateBalance, _editingReceipt.AccountID);
        await App.Database.DeleteAsync(_editingReceipt);

        await DisplayAlert("Deleted", "Crate issue deleted.", "OK");
        await Navigation.PopAsync();
    }

    private async Task<bool> SaveCrateIssueAsync()
    {
        if (_selectedAccount == null)
        {
            await DisplayAlert("Validation", "Please select an account.", "OK");
            return false;
        }
        if (crateTypePicker.SelectedIndex == -1)
        {
            await DisplayAlert("Validation", "Please select crate marka.", "OK");
            return false;
        }

        // TryParse uses the current culture, so decimal quantities follow the device's number
        // format.
        if (string.IsNullOrWhiteSpace(CrateQtyEntry.Text) || !double.TryParse(CrateQtyEntry.Text, out var crateqty))
        {
            await DisplayAlert("Validation", "Please enter a valid crate quantity.", "OK");
            return false;
        }

        var selectedType = crateTypePicker.SelectedItem?.ToString() ?? string.Empty;
        // Guards against a picker item that has no entry in the map, for example if the picker
        // changed after loading.
        if (string.IsNullOrWhiteSpace(selectedType) || !crateTypeMap.TryGetValue(selectedType, out var crateTypeId))
        {
            await DisplayAlert("Validation", "Selected crate marka is invalid.", "OK");
            return false;
        }
        _editingReceipt ??= new CrateReceiptModel();
        // Subtracts the quantity this receipt last added, using its old account ID, so an edit
        // does not count twice. Example: balance 10, old quantity 4, new 6 gives 10 − 4 = 6, then
        // 6 + 6 = 12.
        await App.Database.QueryAsync<AccountModel>("UPDATE Account SET cratebalance = IFNULL(cratebalance, 0) - ? WHERE AccountID = ?", _editingReceipt.CrateBalance, _editingReceipt.AccountID);

        _editingReceipt.EntryDate = datePicker.Date;
        _editingReceipt.AccountName = _selectedAccount.AccountName;
        _editingReceipt.AccountID = _selectedAccount.AccountID;
        _editingReceipt.CrateTypeName = selectedType;
        _editingReceipt.CrateTypeID = crateTypeId;
        _editingReceipt.CrateQty = crateqty;
        _editingReceipt.CrateRemarks = remarksEditor.Text;
        _editingReceipt.Entry = "Isu";
        // CrateBalance records the quantity added to the account, which the next edit or delete
        // subtracts again.
        _editingReceipt.CrateBalance = crateqty;

        await App.Database.SaveAsync(_editingReceipt);

        // The account is re-read from the database so the addition applies to the balance after
        // the reversal above, not to the copy in `_allAccounts`.
        var account = (await App.Database.QueryAsync<AccountModel>(
            "SELECT * FROM Account WHERE AccountID = ?", _selectedAccount.AccountID)).FirstOrDefault();
        if (account != null)
        {
            account.cratebalance = (account.cratebalance ?? 0) + crateqty;
            await App.Database.SaveAsync(account);
        }

        return true;
    }
}
