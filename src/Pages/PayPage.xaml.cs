/*
 * Lists stored payments newest first, filtered by an inclusive date range and a case-insensitive
 * search over account name and short narration, and lets the user edit or delete each one.
 * Payments are loaded from the database on construction and on every appearance into a full cache.
 * ApplyFilters rebuilds the bound collection from that cache whenever the search text or a date
 * changes. Deleting removes the payment's ledger rows and the payment, then recalculates the
 * account's closing balance.
 */
using solver.mandi.shared.Models;
using System.Collections.ObjectModel;

namespace solver.mandi.app.ui.Pages;

public partial class PayPage : ContentPage
{
    public ObservableCollection<SelectablePaymentModel> InventoryItems { get; set; } = [];
    /// <summary>
    /// Unfiltered cache that the filters run against, so search and date changes need no database
    /// call.
    /// </summary>
    private List<SelectablePaymentModel> _allPayments = [];

    public PayPage()
    {
        InitializeComponent();
        BindingContext = this;
        LoadPayments();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Reloads each time the page shows, so payments changed elsewhere appear in the list.
        LoadPayments();
    }

    private async void LoadPayments()
    {
        var payments = await App.Database.GetAllAsync<PaymentModel>();
        _allPayments = payments
            .OrderByDescending(p => p.EntryDate) // sort by EntryDate descending
            .Select(payment => new SelectablePaymentModel
            {
                Payment = payment
            })
            .ToList();

        ApplyFilters();
    }

    private void ApplyFilters()
    {
        DateTime from = fromDatePicker.Date.Value.Date;
        DateTime to = toDatePicker.Date.Value.Date;
        // With an empty search, any payment whose account name or narration is non-null matches,
        // since Contains("") is true; payments with both null are excluded.
        string searchText = searchBar.Text?.ToLower() ?? "";

        // Payments without an EntryDate are always excluded, and dates compare by day only, so a
        // payment at 23:00 on the 'to' day still matches.
        var filtered = _allPayments
            .Where(x =>
                x.Payment.EntryDate.HasValue &&
                x.Payment.EntryDate.Value.Date >= from &&
                x.Payment.EntryDate.Value.Date <= to &&
                (
                    (x.Payment.AccountName?.ToLower().Contains(searchText) ?? false) ||
                    (x.Payment.ShortNarration?.ToLower().Contains(searchText) ?? false)
                )
            )
            .ToList();

        InventoryItems.Clear();
        foreach (var item in filtered)
            InventoryItems.Add(item);
    }

    private void OnSearchTextChanged(object sender, TextChangedEventArgs e) => ApplyFilters();
    private void OnDateChanged(object sender, DateChangedEventArgs e) => ApplyFilters();

    private async void OnEditClicked(object sender, EventArgs e)
    {
        if (sender is Button btn && btn.CommandParameter is SelectablePaymentModel sel)
        {

            await Navigation.PushAsync(new PaymentPage(sel.Payment));
        }
    }

    private async void OnDeleteClicked(object sender, EventArgs e)
    {
        if (sender is Button btn && btn.CommandParameter is SelectablePaymentModel sel)
        {
            bool confirm = await DisplayAlert("Delete", $"Delete payment for {sel.Payment.AccountName}?", "Delete", "Cancel");
            if (!confirm) return;

            // The ledger rows tied to this payment are matched on MainID and particulars 'Payment'
            // and deleted first; the balance is recomputed only after both deletions.
            await App.Database.QueryAsync<CustomerLedgerModel>(
                "DELETE FROM CustomerLedger WHERE particulars='Payment' AND MainID=?", sel.Payment.Id);
            await App.Database.DeleteAsync(sel.Payment);
            await App.Database.UpdateLedgerClosingBalanceAsync(sel.Payment.AccountID);
            InventoryItems.Remove(sel);
            _allPayments.Remove(sel);
        }
    }
}
