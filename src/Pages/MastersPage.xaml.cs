/*
 * Works as a menu for master data: each button handler creates a new customer, item or crate-type
 * page and pushes it onto the navigation stack, and the settings handler only shows an alert.
 */
using Microsoft.Maui.Controls;

namespace solver.mandi.app.ui.Pages;

public partial class MastersPage : ContentPage
{
    public MastersPage()
    {
        // Builds the controls declared in the page markup before the page is shown.
        InitializeComponent();
    }

    private async void OnAddCustomerClicked(object sender, EventArgs e)
    {
        // Each tap builds a new page, so two quick taps push two copies.
        await Navigation.PushAsync(new CustomerPage());
    }

    private async void OnCustomerListClicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new CustomerListPage());
    }

    private async void OnAddItemClicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new ItemsPage());
    }

    private async void OnItemListClicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new ItemListPage());
    }

    private async void OnAddCrateTypeClicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new CrateTypePage());
    }

    private async void OnCrateTypeListClicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new CrateTypeListPage());
    }

    private async void OnSettingsClicked(object sender, EventArgs e)
    {
        // Stays on this page and only shows a notice.
        await DisplayAlert("Coming Soon", "Settings page will be available soon.", "OK");
    }
}
