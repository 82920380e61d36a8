/*
 * Code-behind for a sale register screen: it binds a new view model and runs its load command when
 * the page loads or Load is clicked. Print copies the on-screen totals into a summary and passes
 * the loaded items, the date range and a fixed column list to the PDF helper. Edit and delete take
 * the row's sale from the button's CommandParameter.
 */
using solver.mandi.app.ui.Models;
using solver.mandi.app.ui.Services;
using solver.mandi.app.ui.ViewModels;
using solver.mandi.shared.Models;
using Microsoft.Maui.Controls;

namespace solver.mandi.app.ui.Pages
{
    public partial class SaleRegisterPage : ContentPage
    {
        private readonly SaleRegisterViewModel _vm;

        public SaleRegisterPage()
        {
            InitializeComponent();
            _vm = new SaleRegisterViewModel();
            BindingContext = _vm;
            Loaded += OnSaleLoaded;
        }

        void OnSaleLoaded(object? sender, EventArgs e)
        {
            // Execute starts the load without awaiting it, unlike the click handlers, which await
            // ExecuteAsync.
            _vm.LoadDataCommand.Execute(null);
        }

        async void OnLoadClicked(object sender, EventArgs e)
        {
            await _vm.LoadDataCommand.ExecuteAsync(null);
        }

        async void OnPrintClicked(object sender, EventArgs e)
        {
            // Totals are read from the labels, so the PDF shows whatever the last load displayed.
            var summaryDict = new Dictionary<string, string>
            {
                {"Total Nug ", totalNugLabel.Text },
                {"Total Kg", totalWeightLabel.Text },
                {"Total Exp.", totalExpLabel.Text },
                {"Total Net Amt.", totalNetAmtLabel.Text }
            };

            await PdfHelper.GeneratePdfFromList(_vm.InventoryItems, $"Sale Register ( From {_vm.FromDate:dd-MM-yy} To {_vm.ToDate:dd-MM-yy} )", "SaleRegister.pdf",
                new List<string> { "EntryDate", "AccountName", "ItemName", "Nug", "Kg", "Price", "Per", "Exp", "NetAmount" }, summaryDict);
        }

        async void OnEditClicked(object sender, EventArgs e)
        {
            if (sender is Button btn && btn.CommandParameter is SaleModel sale)
            {
                await Navigation.PushAsync(new SalePage(sale));
            }
        }

        async void OnDeleteClicked(object sender, EventArgs e)
        {
            if (sender is Button btn && btn.CommandParameter is SaleModel sale)
            {
                var confirm = await DisplayAlert("Delete", "Delete this sale entry?", "Delete", "Cancel");
                if (!confirm) return;

                // The sale's ledger rows, matched by particulars 'Sale' and MainID, go first, so
                // the later closing-balance update for the account counts neither them nor the
                // sale.
                await App.Database.QueryAsync<CustomerLedgerModel>("DELETE FROM CustomerLedger WHERE particulars='Sale' AND MainID=?", sale.Id);
                await App.Database.DeleteAsync(sale);
                await App.Database.UpdateLedgerClosingBalanceAsync(sale.AccountID);
                // Reloading drops the deleted entry from the list and its totals.
                await _vm.LoadDataCommand.ExecuteAsync(null);
            }
        }
    }
}
