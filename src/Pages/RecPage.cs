/*
 * Lists stored receipts newest first and narrows them by an inclusive date range and a
 * case-insensitive search over account name and short narration. Receipts load into a private full
 * list on construction and on each appearance, and every filter pass rebuilds the bound collection
 * from that list. Deleting removes the receipt's ledger rows and the receipt, recalculates the
 * account's closing balance, then drops the receipt from both lists.
 */
using solver.mandi.app.ui.Models;
using System.Collections.ObjectModel;
using System.Linq;

namespace solver.mandi.app.ui.Pages
{
    public partial class RecPage : ContentPage
    {
        public ObservableCollection<SelectableReceiptModel> InventoryItems { get; set; } = new();
        /// <summary>
        /// Holds the full sorted set that filters read from, while InventoryItems holds only the
        /// filtered subset.
        /// </summary>
        private List<SelectableReceiptModel> _allReceipts = new();

        public RecPage()
        {
            InitializeComponent();
            BindingContext = this;
            LoadReceipts();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            LoadReceipts();
        }

        private async void LoadReceipts()
        {
            var receipts = await App.Database.GetAllAsync<solver.mandi.shared.Models.ReceiptModel>();
            _allReceipts = receipts
                .OrderByDescending(r => r.EntryDate)
                .Select(receipt => new SelectableReceiptModel { Receipt = receipt })
                .ToList();
            ApplyFilters();
        }

        private void ApplyFilters()
        {
            var from = fromDatePicker.Date.Value.Date;
            var to = toDatePicker.Date.Value.Date;
            // With empty search text, Contains("") matches any non-null name or narration, but a
            // receipt with both null is still excluded.
            var searchText = searchBar.Text?.ToLower() ?? "";

            var filtered = _allReceipts
                .Where(x => x.Receipt.EntryDate.HasValue
                    && x.Receipt.EntryDate.Value.Date >= from
                    && x.Receipt.EntryDate.Value.Date <= to
                    && ((x.Receipt.AccountName?.ToLower().Contains(searchText) ?? false)
                     || (x.Receipt.ShortNarration?.ToLower().Contains(searchText) ?? false)))
                .ToList();

            InventoryItems.Clear();
            foreach (var item in filtered) InventoryItems.Add(item);
        }

        private void OnSearchTextChanged(object sender, TextChangedEventArgs e) => ApplyFilters();
        private void OnDateChanged(object sender, DateChangedEventArgs e) => ApplyFilters();

        private async void OnEditClicked(object sender, EventArgs e)
        {
            if (sender is Button btn && btn.CommandParameter is SelectableReceiptModel sel)
                await Navigation.PushAsync(new ReceiptPage(sel.Receipt));
        }

        private async void OnDeleteClicked(object sender, EventArgs e)
        {
            if (sender is Button btn && btn.CommandParameter is SelectableReceiptModel sel)
            {
                if (!await DisplayAlert("Delete", $"Delete receipt for {sel.Receipt.AccountName}?", "Delete", "Cancel"))
                    return;
                // Removes this receipt's ledger entries before the receipt itself, so the balance
                // recalculation runs without them.
                await App.Database.QueryAsync<solver.mandi.shared.Models.CustomerLedgerModel>("DELETE FROM CustomerLedger WHERE particulars='Receipt' AND MainID=?", sel.Receipt.Id);
                await App.Database.DeleteAsync(sel.Receipt);
                await App.Database.UpdateLedgerClosingBalanceAsync(sel.Receipt.AccountID);
                InventoryItems.Remove(sel);
                // Also removed from the full list so that a later filter pass does not bring it
                // back.
                _allReceipts.Remove(sel);
            }
        }
    }
}
