/*
 * Serves as a menu of entry types: each click handler builds a fresh page and awaits pushing it
 * onto the navigation stack, so going back returns here. The expenses handler opens no page and
 * only shows an alert.
 */
using System;
using Microsoft.Maui.Controls;

namespace solver.mandi.app.ui.Pages
{
    public partial class EntriesPage : ContentPage
    {
        public EntriesPage()
        {
            // Loads the page's XAML layout.
            InitializeComponent();
        }

        private async void OnSaleEntryClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SalePage());
        }

        private async void OnReceiptEntryClicked(object sender, EventArgs e)
        {
            // Passes null as the constructor argument, as the two crate handlers below also do.
            await Navigation.PushAsync(new ReceiptPage(null));
        }

        private async void OnPaymentEntryClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new PaymentPage());
        }

        private async void OnCrateIssueClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new CrateIssuePage(null));
        }

        private async void OnCrateReceiveClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new CrateReceiptPage(null));
        }

        private async void OnExpensesClicked(object sender, EventArgs e)
        {
            // Only an alert is shown, so nothing is added to the navigation stack.
            await DisplayAlert("Coming Soon", "Expenses entry will be available soon.", "OK");
        }
    }
}
