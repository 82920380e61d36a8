/*
 * Shows the stored company settings and lets the user wipe all app data. Each time the page
 * appears, the first settings record from the shared database fills the labels. Removal needs two
 * confirmations, then clears eleven tables in turn and replaces the main page with a new
 * navigation stack rooted at the setup page.
 */
using System.Linq;
using solver.mandi.shared.Models;
using solver.mandi.shared.Services;

namespace solver.mandi.app.ui.Pages;

public partial class CompanyProfilePage : ContentPage
{
    private readonly DatabaseServices _db;

    public CompanyProfilePage()
    {
        InitializeComponent();
        _db = App.Database;
    }

    /// <summary>
    /// Reloads on every appearance, so changes saved elsewhere show when the user returns here.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await LoadCompanyInfo();
    }

    private async Task LoadCompanyInfo()
    {
        var settings = await _db.GetAllAsync<SettingsModel>();
        var s = settings.FirstOrDefault();
        // With no settings row, the labels keep whatever text they already had.
        if (s is null) return;

        // Null fields show "-" instead of an empty label.
        CompanyLabel.Text = s.CompanyName ?? "-";
        AddressLabel.Text = s.Address ?? "-";
        CityLabel.Text    = s.City ?? "-";
        MobileLabel.Text  = s.MobileNumber ?? "-";
        LicenseLabel.Text = s.LicNo ?? "-";
        ModeLabel.Text    = s.IsStandAlone ? "Stand Alone" : "Software Integration";
    }

    private async void OnCloseClicked(object sender, EventArgs e)
        => await Navigation.PopModalAsync();

    private async void OnRemoveCompanyClicked(object sender, EventArgs e)
    {
        bool confirm = await DisplayAlert(
            "Remove Company",
            "Are you sure you want to remove company and all data? This cannot be undone.",
            "Yes, Continue", "Cancel");

        if (!confirm) return;

        string? input = await DisplayPromptAsync(
            "Confirm Removal",
            "Type 123456789 to confirm:",
            "Remove", "Cancel",
            initialValue: "",
            keyboard: Keyboard.Numeric);

        // Cancelling the prompt yields null, which fails this check just as a wrong code does;
        // surrounding spaces are ignored.
        if (input?.Trim() != "123456789")
        {
            await DisplayAlert("Cancelled", "Incorrect code. Company data not removed.", "OK");
            return;
        }

        await _db.DeleteAllAsync("settings");
        await _db.DeleteAllAsync("Account");
        await _db.DeleteAllAsync("CrateType");
        await _db.DeleteAllAsync("Items");
        await _db.DeleteAllAsync("Users");
        await _db.DeleteAllAsync("CrateReceipt");
        await _db.DeleteAllAsync("Crates");
        await _db.DeleteAllAsync("Payment");
        await _db.DeleteAllAsync("Receipt");
        await _db.DeleteAllAsync("Sale");
        await _db.DeleteAllAsync("CustomerLedger");

        await DisplayAlert("Removed", "Company data removed successfully.", "OK");
        // Replacing MainPage drops this modal and the earlier stack, so the user cannot navigate
        // back to pages showing removed data.
        Application.Current!.MainPage = new NavigationPage(new SetupPage());
    }
}
