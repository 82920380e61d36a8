/*
 * Lets the user enter, edit, delete and print a payment made to an account, and keeps that
 * account's ledger in step. OnAppearing loads every account and, when a payment was passed in,
 * fills the form from it. The account entry works as a filtered dropdown: picking an item sets
 * _selectedAccount, and typing clears it. SavePaymentAsync validates the form, saves the payment,
 * replaces its 'Payment' ledger row and recomputes closing balances. Save-and-print then builds a
 * text slip and sends it to a Bluetooth printer before clearing the form.
 */
using solver.mandi.app.ui.Services;
using solver.mandi.shared.Models;

namespace solver.mandi.app.ui.Pages
{
    public partial class PaymentPage : ContentPage
    {
        /// <summary>
        /// Reloaded each time the page appears; it is both the dropdown source and the list that
        /// typed text filters.
        /// </summary>
        private List<AccountModel> _allAccounts = new();
        /// <summary>
        /// Set only by picking from the dropdown or by matching the edited payment's AccountID, so
        /// saving requires a real account rather than typed text.
        /// </summary>
        private AccountModel? _selectedAccount;
        /// <summary>
        /// Null means the next save inserts a new payment; otherwise that object is changed in
        /// place and saved again.
        /// </summary>
        private PaymentModel? _editingPayment;
        /// <summary>
        /// True while code writes accountEntry.Text, so OnAccountTextChanged does not treat the
        /// write as typing and discard the selection.
        /// </summary>
        private bool _settingAccountText;

        /// <summary>
        /// Passing null behaves like the parameterless constructor and opens an empty form for a
        /// new payment.
        /// </summary>
        public PaymentPage(PaymentModel? paymentToEdit = null)
        {
            InitializeComponent();
            _editingPayment = paymentToEdit;
        }

        public PaymentPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Fetched on every appearance, so accounts added elsewhere show up on return.
            _allAccounts = await App.Database.GetAllAsync<AccountModel>();
            if (_editingPayment != null)
            {
                // A payment with no stored date opens with today's date.
                datePicker.Date = _editingPayment.EntryDate ?? DateTime.Today;
                _settingAccountText = true;
                accountEntry.Text = _editingPayment.AccountName;
                _settingAccountText = false;
                accountDropdown.IsVisible = false;
                // Shown with two decimals, e.g. 1500 becomes "1500.00".
                amountEntry.Text = _editingPayment.Amount.ToString("0.00");
                narrationEditor.Text = _editingPayment.ShortNarration;
                // If the account no longer exists this stays null, and saving then asks the user
                // to pick an account.
                _selectedAccount = _allAccounts.FirstOrDefault(c => c.AccountID == _editingPayment.AccountID);
                modifyActionsRow.IsVisible = true;
            }
        }

        private void OnAccountFocused(object sender, FocusEventArgs e)
        {
            // Focus always shows the full list, whatever text is already in the entry.
            accountListView.ItemsSource = _allAccounts;
            accountDropdown.IsVisible = _allAccounts.Any();
        }

        private void OnAccountUnfocused(object sender, FocusEventArgs e)
        {
            // The 150 ms delay gives a tap on a dropdown item time to reach OnAccountSelected
            // before the list hides; the continuation is not on the UI thread, so the change is
            // marshalled back.
            Task.Delay(150).ContinueWith(_ =>
                MainThread.BeginInvokeOnMainThread(() => accountDropdown.IsVisible = false));
        }

        private void OnAccountTextChanged(object sender, TextChangedEventArgs e)
        {
            if (_settingAccountText) return;
            // Any typed change drops the previous pick, so an account must be chosen again from
            // the list.
            _selectedAccount = null;
            balanceLabel.IsVisible = false;
            // Case-insensitive substring match, e.g. "ra" matches "Ramesh" and "Kumar"; accounts
            // with a null name never match.
            var filter = e.NewTextValue?.ToLower() ?? "";
            var matches = string.IsNullOrEmpty(filter)
                ? _allAccounts
                : _allAccounts.Where(a => a.AccountName?.ToLower().Contains(filter) == true).ToList();
            accountListView.ItemsSource = matches;
            accountDropdown.IsVisible = matches.Any();
        }

        private void OnAccountSelected(object sender, EventArgs e)
        {
            // Each dropdown row is a Frame bound to its AccountModel, which carries the account
            // picked.
            if (sender is Frame frame && frame.BindingContext is AccountModel account)
            {
                _settingAccountText = true;
                _selectedAccount = account;
                accountEntry.Text = account.AccountName;
                _settingAccountText = false;
                accountDropdown.IsVisible = false;
                accountEntry.Unfocus();
                balanceLabel.Text = account.LedgerBalanceDisplay;
                // The ledger colour comes as a hex string that Color.FromArgb parses.
                balanceLabel.TextColor = Microsoft.Maui.Graphics.Color.FromArgb(account.LedgerColorHex);
                balanceLabel.IsVisible = true;
            }
        }

        private async void OnSaveandPrintClicked(object sender, EventArgs e)
        {
            // The amount text is printed exactly as typed, not reformatted, e.g. "1500" prints as
            // "1500".
            var selectedAccount = _selectedAccount;
            var amount = amountEntry.Text;
            var narration = narrationEditor.Text;
            if (selectedAccount == null)
            {
                await DisplayAlert("Validation", "Please select an account.", "OK");
                return;
            }

            // Nothing is printed unless the payment was saved.
            if (!await SavePaymentAsync())
            {
                return;
            }

            // Only the first settings row is used; with none, the slip header is blank.
            var settings = (await App.Database.GetAllAsync<SettingsModel>())
                .FirstOrDefault();
            var companyNameAndAddress = "";
            if (settings != null)
            {
                // E.g. "Shop, Town \n 98765 \n", giving a name-and-city line and a phone line.
                companyNameAndAddress = $"{settings.CompanyName ?? ""}, {settings.City ?? ""} \n {settings.MobileNumber ?? ""} \n";
            }

            var receiptData = GetPrintData(
                companyNameAndAddress,
                selectedAccount.AccountName ?? string.Empty,
                selectedAccount.Phone ?? string.Empty,
                selectedAccount.City ?? string.Empty,
                amount ?? string.Empty,
                narration ?? string.Empty
                );

            // A print failure is only reported; the payment is already saved and the form is still
            // cleared.
            await PrintReceiptAsync(receiptData);
            ClearForm();
        }

        /// <summary>
        /// Builds the slip as plain text with 32-dash separators; only the payee name is wrapped in
        /// bold control sequences.
        /// </summary>
        private string GetPrintData(string companyName, string customerName, string mobile, string area, string amount, string narration)
        {
            var boldOn = new byte[] { 0x1B, 0x45, 0x01 };  // ESC E 1 = bold on
            var boldOff = new byte[] { 0x1B, 0x45, 0x00 }; // ESC E 0 = bold off

            var sb = new System.Text.StringBuilder();
            sb.Append("--------------------------------\n");
            sb.Append(companyName);
            sb.Append("\n");
            sb.Append("--------------------------------\n");
            sb.Append("PAYMENT SLIP\n");
            sb.Append("--------------------------------\n");
            sb.Append($"Date   : {datePicker.Date:dd-MM-yyyy}\n");
            sb.Append("Paid to \n");
            // ASCII maps each of these bytes to one character, so the control sequence reaches the
            // printer unchanged within the string.
            sb.Append(System.Text.Encoding.ASCII.GetString(boldOn));
            sb.Append($"{customerName}\n");
            sb.Append(System.Text.Encoding.ASCII.GetString(boldOff));
            sb.Append($"{area}  {mobile}\n");
            sb.Append("--------------------------------\n");
            sb.Append("Amount :  ");
            sb.Append($"{amount}\n");
            sb.Append("--------------------------------\n");
            sb.Append($"{narration}\n");
            sb.Append("--------------------------------\n");
            sb.Append("\n\n");

            return sb.ToString();
        }
        /// <summary>
        /// Sends the receipt text to the connected Bluetooth printer.
        /// </summary>
        private async Task PrintReceiptAsync(string myReceiptData)
        {
            // Any exception from connecting or sending ends in a generic alert and is not
            // rethrown.
            try
            {
                var printerService = new BluetoothPrinterService();

                // 1. Connect to the printer
                if (await printerService.InitializePrinterAsync())
                {
                    // 2. Send the receipt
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

        private async void OnSaveClicked(object sender, EventArgs e)
        {
            // Captured before saving, because SavePaymentAsync sets _editingPayment and the
            // message would otherwise always read "updated".
            var isNew = _editingPayment == null;
            if (!await SavePaymentAsync())
            {
                return;
            }
            await DisplayAlert("Success", isNew ? "Payment saved." : "Payment updated.", "OK");
            ClearForm();
        }

        private async Task<bool> SavePaymentAsync()
        {
            if (_selectedAccount == null || string.IsNullOrWhiteSpace(amountEntry.Text))
            {
                await DisplayAlert("Validation", "Please select an account and enter amount.", "OK");
                return false;
            }
            // Parsing follows the device's current culture.
            if (!double.TryParse(amountEntry.Text, out double amount))
            {
                await DisplayAlert("Error", "Amount must be numeric.", "OK");
                return false;
            }

            // Kept so that, if the payment moves to another account, the old account's balance is
            // recomputed too.
            var oldAccountId = _editingPayment?.AccountID;
            var payment = _editingPayment ?? new PaymentModel();
            payment.EntryDate = datePicker.Date;
            payment.AccountName = _selectedAccount.AccountName;
            payment.AccountID = _selectedAccount.AccountID;
            payment.Amount = amount;
            payment.ShortNarration = narrationEditor.Text;
            await App.Database.SaveAsync(payment);

            // The ledger row is written only when the saved payment has a nonzero Id, which links
            // it via MainID.
            if (payment.Id != 0)
            {
                // Removing the old row first keeps one 'Payment' row per payment, e.g. an edit
                // from 500 to 700 drops the 500 row and adds a 700 debit.
                await App.Database.QueryAsync<CustomerLedgerModel>(
                    "DELETE FROM CustomerLedger WHERE particulars='Payment' and MainID = ?", payment.Id);

                // A payment is recorded as a debit, with the credit at zero.
                var led = new CustomerLedgerModel
                {
                    EntryDate = payment.EntryDate,
                    AccountID = payment.AccountID,
                    AccountName = payment.AccountName,
                    ShortNarration = payment.ShortNarration,
                    particulars = "Payment",
                    dr = amount.ToString("0.00"),
                    cr = "0.00",
                    MainID = payment.Id
                };
                await App.Database.SaveAsync(led);
            }

            await App.Database.UpdateLedgerClosingBalanceAsync(_selectedAccount.AccountID);
            if (oldAccountId != null && oldAccountId != payment.AccountID)
                await App.Database.UpdateLedgerClosingBalanceAsync(oldAccountId.Value);
            // Later saves from this form update this record instead of inserting a new one.
            _editingPayment = payment;
            return true;
        }

        private void ClearForm()
        {
            datePicker.Date = DateTime.Today;
            // This write does not set the guard flag, so the text handler runs and, with an empty
            // filter, reopens the dropdown with every account.
            accountEntry.Text = "";
            amountEntry.Text = "";
            narrationEditor.Text = "";
            _selectedAccount = null;
            balanceLabel.IsVisible = false;
            // Must come after the text reset, which would otherwise leave the full dropdown
            // showing.
            accountDropdown.IsVisible = false;
            accountEntry.Unfocus();
            // The next save inserts a new payment.
            _editingPayment = null;
        }

        private async void OnDeleteEntryClicked(object sender, EventArgs e)
        {
            // A payment that was never saved has nothing to delete.
            if (_editingPayment == null || _editingPayment.Id == 0)
                return;

            var confirm = await DisplayAlert("Delete", "Delete this payment entry?", "Delete", "Cancel");
            if (!confirm)
                return;

            // Ledger rows go first, then the payment, then the balance is recomputed from what
            // remains.
            await App.Database.QueryAsync<CustomerLedgerModel>(
                "DELETE FROM CustomerLedger WHERE particulars='Payment' AND MainID=?", _editingPayment.Id);

            await App.Database.DeleteAsync(_editingPayment);
            await App.Database.UpdateLedgerClosingBalanceAsync(_editingPayment.AccountID);
            await DisplayAlert("Deleted", "Payment entry deleted.", "OK");
            // Returns to the page that opened this one.
            await Navigation.PopAsync();
        }
    }
}
