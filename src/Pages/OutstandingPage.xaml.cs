/*
 * Shows each account with a computed closing balance and narrows the list by a search keyword.
 * Each time the page appears, it reads all accounts and ledger rows, sets each account's closing
 * balance and stores the name-sorted list in allItems. Loading and typing in the search bar both
 * refill FilteredItems, which the self-bound page displays.
 */
using System.Collections.ObjectModel;
using solver.mandi.shared.Models;

namespace solver.mandi.app.ui.Pages
{
    public partial class OutstandingPage : ContentPage
    {
        private ObservableCollection<AccountModel> allItems = new();
        public ObservableCollection<AccountModel> FilteredItems { get; set; } = new();

        public OutstandingPage()
        {
            InitializeComponent();
            BindingContext = this;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await LoadItems();
        }

        private async Task LoadItems()
        {
            var accounts = await App.Database.GetAllAsync<AccountModel>();
            var ledgers = await App.Database.GetAllAsync<CustomerLedgerModel>();
            foreach (var account in accounts)
            {
                var ledgerRows = ledgers.Where(l => l.AccountID == account.AccountID).ToList();
                // Blank or non-numeric amounts count as 0, so "150" and "abc" sum to 150.
                double drTotal = ledgerRows.Sum(e => double.TryParse(e.dr, out double v) ? v : 0);
                double crTotal = ledgerRows.Sum(e => double.TryParse(e.cr, out double v) ? v : 0);
                // A null ledgerbalance counts as 0. For example, 100 plus debits of 150 minus
                // credits of 40 gives 210.
                account.ledgerclosingbalance = (account.ledgerbalance ?? 0) + drTotal - crTotal;
            }

            allItems = new ObservableCollection<AccountModel>(accounts.OrderBy(a => a.AccountName));
            // Reapplies the current search text so that a reload keeps the filter.
            ApplyFilter(ItemSearchBar?.Text ?? "");
        }

        private void ApplyFilter(string keyword)
        {
            string lower = keyword.ToLower();
            // A blank keyword shows everything. Otherwise, the keyword is a case-insensitive
            // substring match on name, phone, area or city, and null fields never match.
            var filtered = string.IsNullOrWhiteSpace(lower)
                ? allItems
                : new ObservableCollection<AccountModel>(allItems.Where(c =>
                    (c.AccountName?.ToLower().Contains(lower) ?? false) ||
                    (c.Phone?.ToLower().Contains(lower) ?? false) ||
                    (c.area?.ToLower().Contains(lower) ?? false) ||
                    (c.City?.ToLower().Contains(lower) ?? false)));

            // Refills the existing instance because the binding holds it and the property raises
            // no change notification.
            FilteredItems.Clear();
            foreach (var item in filtered)
                FilteredItems.Add(item);
        }

        private void ItemSearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            ApplyFilter(e.NewTextValue ?? "");
        }

        private async void OnViewDetailsClicked(object sender, EventArgs e)
        {
            if (sender is Button btn && btn.CommandParameter is AccountModel account)
            {
                var page = new CustomerLedger();
                page.PreSelectAccount(account);
                await Navigation.PushAsync(page);
            }
        }
    }
}
