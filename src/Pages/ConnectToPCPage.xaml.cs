/*
 * Activates a license from a modal page. The connect handler checks that a license number was
 * entered, sends it with the partner code to an activation endpoint as a GET query, and turns the
 * trimmed text reply into either an error alert or a success. On success it replaces the stored
 * settings, sets the app-wide license fields and rebuilds the shell. The cancel handler only
 * closes the modal. ShowStatus and the finally block share the status label and button, so the
 * button stays disabled only while a request is running.
 */
using solver.mandi.shared.Models;

namespace solver.mandi.app.ui.Pages;

public partial class ConnectToPCPage : ContentPage
{
    public ConnectToPCPage()
    {
        InitializeComponent();
    }

    private async void OnConnectClicked(object sender, EventArgs e)
    {
        // Null entries become empty strings, so the checks and escaping below never see null; an
        // empty partner code is allowed and still sent.
        string licenseNo = LicenseNoEntry.Text?.Trim() ?? "";
        string partnerCode = PartnerCodeEntry.Text?.Trim() ?? "";

        if (string.IsNullOrWhiteSpace(licenseNo))
        {
            await DisplayAlert("Error", "Please enter your License / Token Number.", "OK");
            return;
        }

        // Disabling the button stops a second tap from starting a parallel activation while the
        // server call is awaited; the finally block re-enables it on every path.
        ConnectBtn.IsEnabled = false;
        ConnectBtn.Text = "Connecting...";
        ShowStatus("Connecting to server...", "#555");

        try
        {
            // Only the license, the partner code and the two dates are escaped. The entry date is
            // today and the maintenance date is the same day one year on, both formatted as
            // yyyy-MM-dd.
            string queryString =
                "scratchcardno=" + Uri.EscapeDataString(licenseNo) +
                "&partnercode=" + Uri.EscapeDataString(partnerCode) +
                "&companyname=ElroViaUser" +
                "&address=&city=&mobile=" +
                "&software=redmobapp" +
                "&entrydate=" + Uri.EscapeDataString(DateTime.Now.ToString("yyyy-MM-dd")) +
                "&amcdate=" + Uri.EscapeDataString(DateTime.Now.AddYears(1).ToString("yyyy-MM-dd")) +
                "&accountmasters=0&itemmasters=0&vouchers=0&ledgers=0&totalcompanies=1" +
                "&cdkey=1&macid=1&fullkey=1" +
                "&scratchcardid=&userid=&dealerid=&cpuid=&mbid=&gstno=&state=&version=" +
                "&softcategory=75&admcouponcode=&best=0&blaster=0" +
                "&individualsoftcategory=&installedby=&installedbymobile=&installationpartnercode=" +
                "&trade=mandi&nature=mandi&premiumsoftcategory=";

            string url = "http://activation.example/crm/acting.php?activatethisscratchcard=activatethisscratchcard&" + queryString;

            // A new client is created for each attempt and disposed when the try block exits.
            // Hitting the 20-second timeout throws, and the catch below reports it.
            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
            string response = (await client.GetStringAsync(url)).Trim();

            // Any reply other than the six listed codes falls through to default and is handled as
            // a successful activation.
            switch (response)
            {
                case "-1":
                    await DisplayAlert("Error", "Partner code does not match.", "OK");
                    break;

                case "-2":
                    await DisplayAlert("Error", "Not a valid Nimbus Mobile app license.", "OK");
                    break;

                case "-3":
                    await DisplayAlert("Error", "License already registered on another device.", "OK");
                    break;

                case "-4":
                    await DisplayAlert("Error", "Invalid License Number.", "OK");
                    break;

                case "-5":
                    await DisplayAlert("Error", "License is not active.", "OK");
                    break;

                case "-7":
                    await DisplayAlert("Error", "License is in use at another company.", "OK");
                    break;

                default:
                    // Success - save activation record to local DB
                    var settings = new SettingsModel
                    {
                        LicNo = licenseNo,
                        PartnerCode = partnerCode,
                        CompanyName = "Nimbus User",
                        IsActivated = true,
                        IsStandAlone = false,
                        url = ""
                    };

                    // The settings are cleared before saving, so this activation record is the
                    // only one left.
                    await App.Database.DeleteAllAsync("settings");
                    await App.Database.SaveAsync(settings);

                    App.LicenseNo = licenseNo;
                    App.isStandAlone = false;

                    await DisplayAlert("Connected!", "License activated.\n\nGo to Dashboard → Pull Data from PC to sync your company data.", "OK");

                    // Restart shell so the newly activated license is reflected
                    Application.Current!.MainPage = new AppShell();
                    break;
            }
        }
        catch (Exception ex)
        {
            // Timeouts, network errors and non-success HTTP statuses all end up here, because
            // GetStringAsync throws for a non-success status.
            await DisplayAlert("Connection Failed", "Could not connect: " + ex.Message, "OK");
        }
        finally
        {
            ConnectBtn.IsEnabled = true;
            ConnectBtn.Text = "⇄  Connect to Software";
            // The status label is hidden whatever the outcome, because an alert has already
            // reported the result.
            StatusLabel.IsVisible = false;
        }
    }

    private async void OnCancelTapped(object sender, TappedEventArgs e)
    {
        await Navigation.PopModalAsync();
    }

    /// <summary>
    /// colorHex must be a hex string that Color.FromArgb accepts, such as "#555".
    /// </summary>
    private void ShowStatus(string message, string colorHex)
    {
        StatusLabel.Text = message;
        StatusLabel.TextColor = Color.FromArgb(colorHex);
        StatusLabel.IsVisible = true;
    }
}
