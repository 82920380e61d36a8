/*
 * Shows the crate ledger of one account over a date range. The constructor sets the range to the
 * last month up to today and starts filling the account picker. The load button checks that an
 * account is chosen, then calls LoadLedgerAsync. That method reads every crate receipt from
 * App.Database, filters them in memory, fills the list and sets the opening, issued, received and
 * closing labels.
 */
using Microsoft.Maui.Controls;
using solver.mandi.shared.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace solver.mandi.app.ui.Pages
{
    public partial class CrateLedger : ContentPage
    {
        private List<AccountModel> _accounts;
        private System.Collections.ObjectModel.ObservableCollection<CrateReceiptModel> _ledgerItems
            = new System.Collections.ObjectModel.ObservableCollection<CrateReceiptModel>();

        public CrateLedger()
        {
            InitializeComponent();
            fromDatePicker.Date = DateTime.Today.AddMonths(-1);
            toDatePicker.Date = DateTime.Today;
            // Async void, so the constructor returns before accounts arrive; the picker stays
            // empty until the load finishes, and a failure only shows an alert.
            LoadAccountsAsync();
        }

        private async void LoadAccountsAsync()
        {
            try
            {
                _accounts = await App.Database.GetAllAsync<AccountModel>();
                accountPicker.ItemsSource = _accounts;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "Failed to load accounts: " + ex.Message, "OK");
            }
        }

        private async void OnLoadClicked(object sender, EventArgs e)
        {
            var selectedAccount = accountPicker.SelectedItem as AccountModel;

            if (selectedAccount == null)
            {
                await DisplayAlert("Warning", "Please select an account.", "OK");
                return;
            }

            await LoadLedgerAsync(selectedAccount);
        }

        private async System.Threading.Tasks.Task LoadLedgerAsync(AccountModel selectedAccount)
        {
            try
            {
                // The list is unbound while the collection is cleared and refilled, and rebound
                // once it is complete.
                ledgerList.ItemsSource = null;
                _ledgerItems.Clear();

                var allTransactions = await App.Database.GetAllAsync<CrateReceiptModel>();
                var fromDate = fromDatePicker.Date;
                var toDate = toDatePicker.Date;

                var accountTransactions = allTransactions
                    .Where(x => x.AccountID == selectedAccount.AccountID)
                    .ToList();

                var totalAllOver = accountTransactions.Sum(x => x.CrateBalance);
                // Treats the stored balance as already including every receipt: stored 50 with
                // receipts summing 30 gives an opening of 20; a null stored balance counts as 0.
                var opening = (selectedAccount.cratebalance ?? 0) - totalAllOver;

                var beforeFrom = accountTransactions
                    .Where(x => x.EntryDate < fromDate)
                    .ToList();

                // Adds receipts dated before the start date, e.g. 20 + 5 = 25, shown as "25.00
                // Lene"; zero also shows Lene, negatives Dene.
                var openingForPeriod = opening
                    + beforeFrom.Sum(x => x.CrateBalance);

                var openingText = openingForPeriod >= 0
                    ? $"{Math.Abs(openingForPeriod):N2} Lene"
                    : $"{Math.Abs(openingForPeriod):N2} Dene";

                openingBalanceLabel.Text = "Crates Opening Balance: " + openingText;

                // The start compares full date-times, while the end compares dates only, so
                // entries at any time on the end date count; entries with no date fail both tests.
                var periodTransactions = accountTransactions
                    .Where(x => x.EntryDate >= fromDate && x.EntryDate?.Date <= toDate)
                    .OrderBy(x => x.EntryDate)
                    .ToList();

                double drTotal = 0;
                double crTotal = 0;

                foreach (var item in periodTransactions)
                {
                    _ledgerItems.Add(item);

                    var balance = item.CrateBalance;

                    // Zero balances add to neither total.
                    if (balance > 0)
                        drTotal += balance;
                    else if (balance < 0)
                        crTotal += Math.Abs(balance);
                }

                ledgerList.ItemsSource = _ledgerItems;

                totalsOpeningLabel.Text = "Crates Opening Balance: " + openingText;
                drTotalLabel.Text = $" + Total Issued. :  {drTotal}";
                crTotalLabel.Text = $" - Total Received. :  {crTotal}";

                // Example: 25 + 10 issued - 4 received = 31.
                var closingBalance = openingForPeriod + drTotal - crTotal;

                var closingText = closingBalance >= 0
                    ? $"{Math.Abs(closingBalance):N2} Lene"
                    : $"{Math.Abs(closingBalance):N2} Dene";

                closingBalanceLabel.Text = " = Closing Balance: " + closingText;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "Failed to load  Crate ledger: " + ex.Message, "OK");
            }
        }
    }
}
