/*
 * Activates the app with a remote licensing service, using the license number and partner code
 * typed on this page and the company details from the first stored settings row. If the reply
 * contains "success", all stored settings are replaced by one activated record, App.LicenseNo is
 * set, and the app moves to a login page inside a navigation page. The codes -1 to -5 each show
 * their own error alert, and exceptions from the request show their message.
 */
using solver.mandi.shared.Models;
using solver.mandi.shared.Services;

namespace solver.mandi.app.ui.Pages
{
    public partial class CompanyLicensePage : ContentPage
    {
        private readonly DatabaseServices _db;

        public CompanyLicensePage()
        {
            InitializeComponent();
            _db = App.Database;
        }

        private async void OnRegisterClicked(object sender, EventArgs e)
        {
            // The null-conditional trim gives null when the entry is empty, and the check below
            // rejects null, empty and whitespace alike.
            var licenseNo = LicenseEntry.Text?.Trim();
            var partnerCode = PartnerEntry.Text?.Trim();
            var companyname = "";
            var city = "";
            var mobile = "";
            var address = "";

            // Only the first settings row is read; if there are no rows, the four company fields
            // stay empty strings.
            var settings = (await App.Database.GetAllAsync<SettingsModel>()).FirstOrDefault();
            if (settings != null)
            {
                companyname = settings.CompanyName;
                city = settings.City;
                mobile = settings.MobileNumber;
                address = settings.Address;
            }


            // This check runs before any network call is made.
            if (string.IsNullOrWhiteSpace(licenseNo) || string.IsNullOrWhiteSpace(partnerCode))
            {
                await DisplayAlert("Error", "Enter both License No. and Partner Code", "OK");
                return;
            }

            try
            {
                  // Each value goes through Uri.EscapeDataString, so spaces or '&' in a company
                  // name can't break the query string; the ?? "" guards null fields from the
                  // settings row.
                  var url = $"https://licensing.example/crm/acting.php?activatethisscratchcard=activatethisscratchcard&softcategory=86&scratchcardno={Uri.EscapeDataString(licenseNo)}&partnercode={Uri.EscapeDataString(partnerCode)}&companyname={Uri.EscapeDataString(companyname ?? "")}&city={Uri.EscapeDataString(city ?? "")}&software=redappstandalone&mobile={Uri.EscapeDataString(mobile ?? "")}&address={Uri.EscapeDataString(address ?? "")}";
                var client = new HttpClient();

                var responseStr = await client.GetStringAsync(url);
                if (responseStr != null)
                {
                    // This is a substring match, tested before the exact negative codes, so any
                    // reply containing "success" counts as activated.
                    if (responseStr.Contains("success"))
                    {
                        // save license
                        var settings2 = new SettingsModel
                        {
                            LicNo = licenseNo,
                            PartnerCode = partnerCode,
                            CompanyName = companyname,
                            Address = address?.Trim(),
                            City = city?.Trim(),
                            MobileNumber = mobile?.Trim(),
                            IsActivated = true,
                            IsStandAlone = true,
                            url = ""
                        };

                        // Clearing the settings table first means the new record isn't left behind
                        // older rows when FirstOrDefault reads settings later.
                        await App.Database.DeleteAllAsync("settings");

                        await App.Database.SaveAsync<SettingsModel>(settings2);

                        App.LicenseNo = licenseNo;

                        await DisplayAlert("Success", "App activated successfully", "OK");

                        // Replacing MainPage drops this page and its navigation history, so the
                        // user can't navigate back to activation.
                        Application.Current.MainPage = new NavigationPage(new LoginPage());
                    }
                    else if (responseStr == "-1")
                    {
                        // The negative codes must match the whole reply exactly; any other reply
                        // leaves the page as it is, with no alert.
                        await DisplayAlert("Error", "Partner Code does not match", "OK");
                    }
                    else if (responseStr == "-2")
                    {
                        await DisplayAlert("Error", "License Category must be 'Red Apple App License'", "OK");
                    }
                    else if (responseStr == "-3")
                    {
                        await DisplayAlert("Error", "License already registered at some another company'", "OK");
                    }
                    else if (responseStr == "-4")
                    {
                        await DisplayAlert("Error", "License no. is not working'", "OK");
                    }
                    else if (responseStr == "-5")
                    {
                        await DisplayAlert("Error", "License no. is inactive'", "OK");
                    }
                }
                else
                {
                    await DisplayAlert("Error", "Invalid response from server", "OK");
                }
            }
            catch (Exception ex)
            {
                // GetStringAsync throws HttpRequestException on network failures and non-success
                // HTTP statuses, and those errors end up here.
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

    }
}
