/*
 * Shows a crate ledger for one account over a chosen date range. The constructor fills the account
 * picker from the database, and picking an account stores its ID and name in fields. On Load,
 * every crate entry is read, an opening balance is computed from the account's entries before the
 * start date, and entries inside the range are listed in date order. Totals and a closing balance
 * are then written to labels.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using solver.mandi.shared.Models;
using Microsoft.Maui.Controls;
using System.Linq;
using System;

namespace solver.mandi.app.ui.Pages
{
    public partial class CratesPage : ContentPage
    {
        /// <summary>
        /// Zero means no account has been chosen yet; OnLoadClicked checks for it before loading.
        /// </summary>
        private double _accountId = 0;
        private string _accountName = string.Empty;
        private ObservableCollection<CratesModel> _ledgerItems = new ObservableCollection<CratesModel>();
        private List<AccountModel> _accounts = new List<AccountModel>();

        public CratesPage()
        {
            InitializeComponent();
            
            // Set default dates
            fromDatePicker.Date = DateTime.Today.AddMonths(-1);
            toDatePicker.Date = DateTime.Today;
            
            // Runs as async void, so the constructor returns before the accounts arrive; errors
            // are shown in an alert.
            LoadAccounts();
        }

        private async void LoadAccounts()
        {
            try
            {
                _accounts = await App.Database.GetAllAsync<AccountModel>();
                // The picker holds only names, so OnAccountSelected maps a name back to its
                // account through _accounts.
                accountNamePicker.ItemsSource = _accounts.Select(a => a.AccountName).ToList();
                
                if (_accounts.Any())
                {
                    // Selects the first account by default whenever at least one exists.
                    accountNamePicker.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "Failed to load accounts: " + ex.Message, "OK");
            }
        }

        private void OnAccountSelected(object? sender, EventArgs e)
        {
            if (accountNamePicker.SelectedIndex >= 0)
            {
                var selectedName = accountNamePicker.SelectedItem.ToString();
                // If two accounts share a name, the first one in _accounts is chosen.
                var selectedAccount = _accounts.FirstOrDefault(a => a.AccountName == selectedName);
                if (selectedAccount != null)
                {
                    _accountName = selectedAccount.AccountName;
                    _accountId = selectedAccount.AccountID;
                }
            }
        }

        private async void OnLoadClicked(object? sender, EventArgs e)
        {
            if (_accountId == 0)
            {
                await DisplayAlert("Error", "Please select an account.", "OK");
                return;
            }
            
            await LoadLedgerAsync();
        }

        private async Task LoadLedgerAsync()
        {
            try
            {
                // Unbinds the list so it is not tied to the collection while it is cleared and
                // refilled; it is bound again after the loop.
                ledgerList.ItemsSource = null;
                _ledgerItems.Clear();

                var allItems = await App.Database.GetAllAsync<CratesModel>();
                
                var fromDate = fromDatePicker.Date;
                var toDate = toDatePicker.Date;

                // 1. Opening Balance Calculation (All transactions before fromDate)
                var prevItems = allItems.Where(x => x.AccountID == _accountId && x.EntryDate < fromDate).ToList();
                double prevIssued = 0;
                double prevReceived = 0;
                
                foreach(var item in prevItems)
                {
                    if (item.Issued != 0) prevIssued += item.Issued;
                    if (item.Received != 0) prevReceived += item.Received;
                }

                // Positive means more crates issued than received. Example: 50 issued and 20
                // received before the range give 30, shown as "30.00 Iss.".
                double openingBalance = prevIssued - prevReceived;
                
                string openingText;
                if (openingBalance >= 0)
                    openingText = $"{Math.Abs(openingBalance):N2} Iss.";
                else
                    openingText = $"{Math.Abs(openingBalance):N2} Rec.";

                openingBalanceLabel.Text = $"Opening Balance: {openingText}";

                // 2. Period Transactions 
                var items = allItems
                    .Where(x => x.AccountID == _accountId && x.EntryDate >= fromDate && x.EntryDate <= toDate)
                    .OrderBy(x => x.EntryDate)
                    .ToList();

                double totalIssued = 0;
                double totalReceived = 0;

                foreach (var item in items)
                {
                    _ledgerItems.Add(item);
                    if (item.Issued != 0) totalIssued += item.Issued;
                    if (item.Received != 0) totalReceived += item.Received;
                }

                ledgerList.ItemsSource = _ledgerItems;

                // 3. Totals & Closing Balance calculation
                drTotalLabel.Text = $" + Total Issued. :  {totalIssued:N2}"; 
                crTotalLabel.Text = $" - Total Received. :  {totalReceived:N2}";

                // Continuing the example, 10 issued and 45 received in the range give 30 + 10 - 45
                // = -5, shown as "5.00 Issuable"; zero or above is labelled Receivable.
                double closingBalance = openingBalance + totalIssued - totalReceived;
                
                string closingText;
                if (closingBalance >= 0)
                    closingText = $"{Math.Abs(closingBalance):N2} Receivable";
                else
                    closingText = $"{Math.Abs(closingBalance):N2} Issuable";

                closingBalanceLabel.Text = $" = Net Balance: {closingText}";
            }
            catch (Exception ex)
            {
                // Any failure while reading or computing is shown in an alert, so labels set
                // earlier in this run keep their new values.
                await DisplayAlert("Error", "Failed to load Crates: " + ex.Message, "OK");
            }
        }
    }
}
