/*
 * Activates the app from a license form. The entered license number is sent to a remote JSON
 * service, and the partner code in the first returned record is compared with the one the user
 * typed. On a match, the company details and a server address are saved as the only settings
 * record. App.LicenseNo is then set and the app switches to the login page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Microsoft.Maui.Controls;
using Newtonsoft.Json;
using solver.mandi.shared.Models;
using solver.mandi.shared.Services;

namespace solver.mandi.app.ui.Pages
{
    public partial class LicensePage : ContentPage
    {
        DatabaseServices _db;
        public LicensePage()
        {
            InitializeComponent();
            _db = App.Database;
        }

        /// <summary>
        /// Both fields must be filled before any network call. Every failure path shows an alert
        /// and leaves the stored settings unchanged.
        /// </summary>
        private async void OnRegisterClicked(object sender, EventArgs e)
        {
            string licenseNo = LicenseEntry.Text?.Trim();
            string partnerCode = PartnerEntry.Text?.Trim();
            // Defaults to an empty string so the trailing-slash check below never runs on null.
            string pcUrl = UrlEntry.Text?.Trim() ?? "";

            if (string.IsNullOrWhiteSpace(licenseNo) || string.IsNullOrWhiteSpace(partnerCode))
            {
                await DisplayAlert("Error", "Enter both License No. and Partner Code", "OK");
                return;
            }

            try
            {
                // Escaping stops characters such as spaces or "&" in the license number from
                // breaking the query string.
                string url = "https://licensing.example/crm/json.php?fetch=getpcode&scratchcardno=" + Uri.EscapeDataString(licenseNo);

                using var client = new HttpClient();
                string response = await client.GetStringAsync(url);

                var data = JsonConvert.DeserializeObject<List<ScratchCardResponse>>(response);
                // Only the first record is used. A null result or an empty array both lead to the
                // invalid-response alert.
                var matched = data?.FirstOrDefault();

                if (matched != null)
                {
                    // Ordinal, case-sensitive comparison. The typed code is trimmed but the server
                    // value is not.
                    if (matched.partnercode == partnerCode)
                    {
                        SettingsModel settings = new SettingsModel
                        {
                            LicNo = licenseNo,
                            PartnerCode = partnerCode,
                            CompanyName = matched.companyname,
                            Address = matched.address?.Trim(),
                            City = matched.city?.Trim(),
                            MobileNumber = matched.mobile?.Trim(),
                            IsActivated = true,
                            url = pcUrl.EndsWith("/") ? pcUrl : pcUrl + "/"
                        };

                        // Earlier settings are cleared first, so the new activation replaces them.
                        await App.Database.DeleteAllAsync("settings");
                        await App.Database.SaveAsync(settings);
                        App.LicenseNo = licenseNo;

                        await DisplayAlert("Success", "App activated successfully", "OK");
                        // Replacing MainPage drops this page, so back navigation cannot return to
                        // activation.
                        Application.Current.MainPage = new NavigationPage(new LoginPage());
                    }
                    else
                    {
                        await DisplayAlert("Error", "Partner Code does not match", "OK");
                    }
                }
                else
                {
                    await DisplayAlert("Error", "Invalid response from server", "OK");
                }
            }
            catch (Exception ex)
            {
                // Network errors, non-success HTTP statuses and malformed JSON all end here, and
                // only the exception message is shown.
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Shape of one element in the JSON array the service returns.
        /// </summary>
        private class ScratchCardResponse
        {
            [JsonProperty("companyname")]
            public string companyname { get; set; }
            [JsonProperty("address")]
            public string address { get; set; }
            [JsonProperty("city")]
            public string city { get; set; }
            [JsonProperty("mobile")]
            public string? mobileRaw { get; set; }

            [JsonProperty("partnercode")]
            public string? partnercodeRaw { get; set; }

            /// <summary>
            /// These read-only views expose the raw values and are excluded from JSON mapping.
            /// </summary>
            [JsonIgnore]
            public string? mobile => mobileRaw?.ToString();

            [JsonIgnore]
            public string? partnercode => partnercodeRaw?.ToString();

        }
    }
}
