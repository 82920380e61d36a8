/*
 * Shows the first stored settings record and lets the user turn a 4-character PIN on or off, or
 * reset the app. LoadSettingsAsync runs on each appearance and sets the PIN switch while _loading
 * is raised, so the toggle handler ignores that change. Turning the switch off clears the stored
 * PIN, and saving writes it with SecurityEnabled set. Each database step reads the first
 * SettingsModel row and stops quietly if there is none. Reset empties the listed tables, clears
 * the App-level company fields and replaces the main page with SetupPage.
 */
using solver.mandi.shared.Models;

namespace solver.mandi.app.ui.Pages;

public partial class SecuritySettingsPage : ContentPage
{
    /// <summary>
    /// Starts true so that toggle events raised before or during loading are skipped.
    /// </summary>
    private bool _loading = true;

    public SecuritySettingsPage()
    {
        InitializeComponent();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await LoadSettingsAsync();
    }

    private async Task LoadSettingsAsync()
    {
        _loading = true;
        // Only the first row is used; if none exists the method returns with _loading still true,
        // so later switch toggles are ignored.
        var settings = (await App.Database.GetAllAsync<SettingsModel>()).FirstOrDefault();
        if (settings == null) return;

        LblCompany.Text = settings.CompanyName ?? "";
        LblCity.Text = settings.City ?? "";
        LblMobile.Text = settings.MobileNumber ?? "";
        LblRole.Text = settings.NatureOfBusiness ?? "";
        LblLicense.Text = settings.IsStandAlone ? "Standalone" : $"License: {settings.LicNo}";

        // PIN toggle
        PinSwitch.IsToggled = settings.SecurityEnabled && !string.IsNullOrEmpty(settings.PinCode);
        // The switch shows on only when security is enabled and a PIN is stored, e.g.
        // SecurityEnabled true with an empty PinCode shows it off.
        PinSetupSection.IsVisible = PinSwitch.IsToggled;

        _loading = false;
    }

    private void OnPinSwitchToggled(object sender, ToggledEventArgs e)
    {
        if (_loading) return;
        PinSetupSection.IsVisible = e.Value;
        if (!e.Value)
        {
            // Toggled off — disable PIN immediately
            _ = DisablePinAsync();
        }
    }

    private async Task DisablePinAsync()
    {
        var settings = (await App.Database.GetAllAsync<SettingsModel>()).FirstOrDefault();
        if (settings == null) return;
        settings.SecurityEnabled = false;
        settings.PinCode = null;
        await App.Database.SaveAsync(settings);
    }

    private async void OnSavePinClicked(object sender, EventArgs e)
    {
        string pin = PinEntry.Text?.Trim() ?? "";
        string confirm = ConfirmPinEntry.Text?.Trim() ?? "";

        // Only length is checked after trimming, e.g. " 1234 " becomes "1234" and passes.
        if (pin.Length != 4)
        {
            ShowPinStatus("PIN must be exactly 4 digits.", success: false);
            return;
        }

        if (pin != confirm)
        {
            ShowPinStatus("PINs do not match.", success: false);
            return;
        }

        var settings = (await App.Database.GetAllAsync<SettingsModel>()).FirstOrDefault();
        if (settings == null) return;

        settings.SecurityEnabled = true;
        settings.PinCode = pin;
        await App.Database.SaveAsync(settings);

        // Entries are cleared only after a save; validation failures keep the typed text.
        PinEntry.Text = "";
        ConfirmPinEntry.Text = "";
        ShowPinStatus("PIN saved successfully.", success: true);
    }

    private void ShowPinStatus(string message, bool success)
    {
        PinStatusLabel.Text = message;
        PinStatusLabel.TextColor = success
            ? Color.FromArgb("#2E7D32")
            : Color.FromArgb("#C62828");
        PinStatusLabel.IsVisible = true;
    }

    private async void OnRemoveCompanyClicked(object sender, EventArgs e)
    {
        bool confirmed = await DisplayAlert(
            "Reset App",
            "This will delete all company data and reset the app to factory settings. Are you sure?",
            "Yes, Reset", "Cancel");

        if (!confirmed) return;

        // Tables are cleared one after another, so an exception from one call stops the remaining
        // deletes.
        await App.Database.DeleteAllAsync("settings");
        await App.Database.DeleteAllAsync("Account");
        await App.Database.DeleteAllAsync("CrateType");
        await App.Database.DeleteAllAsync("Items");
        await App.Database.DeleteAllAsync("Users");
        await App.Database.DeleteAllAsync("CrateReceipt");
        await App.Database.DeleteAllAsync("Crates");
        await App.Database.DeleteAllAsync("Payment");
        await App.Database.DeleteAllAsync("Receipt");
        await App.Database.DeleteAllAsync("Sale");
        await App.Database.DeleteAllAsync("CustomerLedger");

        App.LicenseNo = "";
        App.isStandAlone = false;
        App.CompanyName = "";

        // Replacing MainPage drops this page's navigation stack and starts setup afresh.
        App.Current!.MainPage = new NavigationPage(new SetupPage());
    }
}
