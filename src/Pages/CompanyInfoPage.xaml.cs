/*
 * Registers a company from a form. Both buttons run the same validate-and-save step, then show an
 * alert and replace the root page: the activate button leads to license entry, the demo button to
 * login. The save step replaces the stored settings and users with one DEMO-licensed settings
 * record and one user, and updates the shared App fields.
 */
using solver.mandi.shared.Models;
using Application = Microsoft.Maui.Controls.Application;
using Debug = System.Diagnostics.Debug;
namespace solver.mandi.app.ui.Pages;

#pragma warning disable IDE1006
public partial class CompanyInfoPage : ContentPage
#pragma warning restore IDE1006
{
    public CompanyInfoPage()
    {
        InitializeComponent();
    }
    private async void OnActivateClicked(object? sender, EventArgs e)
    {
        // On failure the error alert has already been shown inside activatethis, so this just
        // stops.
        if (!await activatethis())
            return;
        await DisplayAlert("Success", "Thanks for Registering, Please Enter App license no. and partner code", "OK");
        // Setting MainPage replaces the whole navigation stack, so the user cannot go back to this
        // form.
        Application.Current.MainPage = new NavigationPage(new CompanyLicensePage());
        
    }
    private async void OnDemoClicked(object? sender, EventArgs e)
    {
        if (!await activatethis())
            return;
        await DisplayAlert("Success", "Thanks for Registering, Continue this app in Demo Mode", "OK");
        Application.Current.MainPage = new NavigationPage(new LoginPage());

    }
    private async Task<bool> activatethis()
    {
        // The ?. keeps a null Text as null, and the check below treats null the same as blank
        // input.
        string company = CompanyName.Text?.Trim();
        string address = AddressName.Text?.Trim();
        string city = CityName.Text?.Trim();
        string mobile = MobileNumber.Text?.Trim();
        string username = UserName.Text?.Trim();
        string password = Password.Text?.Trim();

        if (string.IsNullOrWhiteSpace(company) || string.IsNullOrWhiteSpace(address) ||
            string.IsNullOrWhiteSpace(city) || string.IsNullOrWhiteSpace(mobile) ||
            string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password))
        {
            await DisplayAlert("Error", "All fields are required", "OK");
            return false;
        }

        // Both buttons save the same record, marked activated and standalone, with DEMO in the
        // license and partner code.
        var settings = new SettingsModel
        {
            LicNo = "DEMO",
            PartnerCode = "DEMO",
            CompanyName = company,
            Address = address,
            City = city,
            MobileNumber = mobile,
            IsActivated = true,
            IsStandAlone = true,
            url=""
        };

        var user = new UserModel
        {
            Username = username,
            Password1 = password
        };
        // 💾 Save all models to DB
        await App.Database.DeleteAllAsync("settings");
        // The table is cleared first, so only this one settings record remains.
        await App.Database.SaveAsync(settings);
        
        await App.Database.DeleteAllAsync("users");
        await App.Database.SaveAsync(user);
        App.LicenseNo = "DEMO";
        App.isStandAlone = true;
        return true;
    }
}
