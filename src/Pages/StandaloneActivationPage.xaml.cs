/*
 * Collects business details and a mobile number, obtains a four-character code, and then saves a
 * standalone settings record before switching to the main shell. Send OTP checks the fields, posts
 * them as form data to a remote endpoint, and keeps either a 4-character code from the JSON reply
 * or a locally generated one. That code is stored in _generatedCode and placed in the entry.
 * Verify compares the entry with that field, then sets _mobileVerified and enables activation, so
 * the three handlers are meant to run in that order. Activate replaces the stored settings with
 * one standalone record and updates the App-level state.
 */
using System.Security.Cryptography;
using solver.mandi.shared.Models;
using solver.mandi.shared.Services;

namespace solver.mandi.app.ui.Pages;

public partial class StandaloneActivationPage : ContentPage
{
    private readonly DatabaseServices _db;
    /// <summary>
    /// Set only by OnVerifyOtpClicked; OnActivateClicked stops with an alert while this is false.
    /// </summary>
    private bool _mobileVerified = false;
    /// <summary>
    /// Holds the code issued by the most recent OnSendOtpClicked and is empty until then.
    /// </summary>
    private string _generatedCode = "";

    public StandaloneActivationPage()
    {
        InitializeComponent();
        _db = App.Database;

        // The selected item's text is both sent to the server and saved as NatureOfBusiness, so
        // these strings are the stored values.
        NatureOfBusinessPicker.Items.Add("Commission Agent");
        NatureOfBusinessPicker.Items.Add("Farmer (Grower)");
        NatureOfBusinessPicker.Items.Add("Retailer");
    }

    private async void OnSendOtpClicked(object sender, EventArgs e)
    {
        var mobile = MobileNumber.Text?.Trim() ?? "";
        var company = CompanyName.Text?.Trim() ?? "";
        var address = AddressName.Text?.Trim() ?? "";
        var city = CityName.Text?.Trim() ?? "";
        var nature = NatureOfBusinessPicker.SelectedItem?.ToString() ?? "";

        // Only the length is checked, so any ten or more characters pass and "98765" fails.
        if (mobile.Length < 10)
        {
            await DisplayAlert("Error", "Valid mobile number enter karein", "OK");
            return;
        }

        if (string.IsNullOrWhiteSpace(company) || string.IsNullOrWhiteSpace(address) ||
            string.IsNullOrWhiteSpace(city) || string.IsNullOrWhiteSpace(nature))
        {
            await DisplayAlert("Error", "Pehle sabhi fields fill karein", "OK");
            return;
        }

        SendOtpBtn.IsEnabled = false;
        OtpStatusLabel.IsVisible = true;
        OtpStatusLabel.TextColor = Colors.Gray;
        OtpStatusLabel.Text = "Connecting...";

        // The local code is made before the request so that a code exists even if the call fails,
        // times out or returns an unusable reply.
        string code = GenerateCode();

        try
        {
            // When the 10-second timeout is hit, an exception is thrown, and the empty catch below
            // absorbs it.
            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
            var content = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("company", company),
                new KeyValuePair<string, string>("address", address),
                new KeyValuePair<string, string>("city",    city),
                new KeyValuePair<string, string>("mobile",  mobile),
                new KeyValuePair<string, string>("nature",  nature)
            });

            var response = await client.PostAsync("https://activation.example/mandiapp/registerstandalone.php", content);

            if (response.IsSuccessStatusCode)
            {
                var result = Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(
                    await response.Content.ReadAsStringAsync());
                string apiCode = result?.code?.ToString() ?? "";
                // A server code replaces the local one only if it is exactly 4 characters long. A
                // 6-character reply, for example, leaves the local code in place.
                if (apiCode.Length == 4)
                    code = apiCode;
            }
        }
        catch { }

        // The empty catch swallows network and JSON errors, so control always reaches this point
        // with either the server code or the local code.
        _generatedCode = code;

        OtpStatusLabel.Text = "Sending OTP...";
        await Task.Delay(2600);

        // The entry is filled with the issued code, so pressing verify without editing it matches
        // _generatedCode.
        OtpEntry.Text = code;
        OtpSection.IsVisible = true;
        OtpStatusLabel.Text = "OTP received";
        OtpStatusLabel.TextColor = Colors.Green;
    }

    private async void OnVerifyOtpClicked(object sender, EventArgs e)
    {
        var entered = OtpEntry.Text?.Trim() ?? "";
        // The comparison is exact and case-sensitive after trimming.
        if (entered != _generatedCode)
        {
            await DisplayAlert("Error", "Invalid OTP", "OK");
            return;
        }

        _mobileVerified = true;
        OtpSection.IsVisible = false;
        // Disabling the mobile field and the send button keeps the verified number fixed until
        // activation.
        MobileNumber.IsEnabled = false;
        SendOtpBtn.IsEnabled = false;
        OtpStatusLabel.Text = "Mobile verified!";
        OtpStatusLabel.TextColor = Colors.Green;
        ActivateBtn.IsEnabled = true;
    }

    private async void OnActivateClicked(object sender, EventArgs e)
    {
        if (!_mobileVerified)
        {
            await DisplayAlert("Error", "Pehle mobile verify karein", "OK");
            return;
        }

        // Fields are read again here, so edits made after verification are the ones saved. Mobile
        // is not re-checked because its field is disabled.
        var company = CompanyName.Text?.Trim();
        var address = AddressName.Text?.Trim();
        var city = CityName.Text?.Trim();
        var mobile = MobileNumber.Text?.Trim();
        var nature = NatureOfBusinessPicker.SelectedItem?.ToString();

        if (string.IsNullOrWhiteSpace(company) || string.IsNullOrWhiteSpace(address) ||
            string.IsNullOrWhiteSpace(city) || string.IsNullOrWhiteSpace(nature))
        {
            await DisplayAlert("Error", "All fields are required", "OK");
            return;
        }

        var settings = new SettingsModel
        {
            LicNo          = "STANDALONE",
            PartnerCode    = "LOCAL",
            CompanyName    = company,
            Address        = address,
            City           = city,
            MobileNumber   = mobile,
            NatureOfBusiness = nature,
            IsActivated    = true,
            IsStandAlone   = true,
            url            = ""
        };

        // Deleting before saving makes the new record replace any earlier settings rows.
        await App.Database.DeleteAllAsync("settings");
        await App.Database.SaveAsync(settings);

        App.LicenseNo   = "STANDALONE";
        App.isStandAlone = true;

        await DisplayAlert("Success", "App activated in Standalone mode", "OK");
        // Replacing MainPage leaves this page behind.
        Application.Current.MainPage = new AppShell();
    }

    private static string GenerateCode()
    {
        // The 32 symbols leave out I, O, 0 and 1. GetInt32 picks each position from a
        // cryptographic generator, which gives 32^4 = 1,048,576 possible codes.
        const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
        return new string(Enumerable.Range(0, 4)
            .Select(_ => chars[RandomNumberGenerator.GetInt32(chars.Length)]).ToArray());
    }
}
