/*
 * Runs the login screen: when it appears, the standalone flag decides which buttons show, and the
 * company labels are filled from the first settings record in the local database. Login compares
 * the trimmed username and password with the stored user records and, on a match, replaces the
 * main page with the shell. Sync downloads a JSON user list chosen by license number and replaces
 * the local users table with it. Removing company data clears a fixed list of tables and returns
 * to setup. All handlers share the database service taken from the app at construction.
 */
using System.Net.Http;
using Microsoft.Maui.Controls;
using Newtonsoft.Json;
using solver.mandi.shared.Services;
using solver.mandi.shared.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace solver.mandi.app.ui.Pages
{
    public partial class LoginPage : ContentPage
    {
        private readonly DatabaseServices _db;
        public LoginPage()
        {
            InitializeComponent();
            _db = App.Database;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // A null standalone flag counts as not standalone, so the sync button shows and the
            // continue-without-login button is hidden.
            bool standAlone = App.isStandAlone ?? false;
            SyncButton.IsVisible = !standAlone;
            ContinueWithoutLoginBtn.IsVisible = standAlone;

            await LoadCompanyInfo();
        }

        private async Task LoadCompanyInfo()
        {
            // Only the first settings row is read; with no rows the labels fall back to N/A and
            // empty text.
            var company = (await _db.GetAllAsync<SettingsModel>()).FirstOrDefault();
            if (company != null)
            {
                CompanyLabel.Text = "Company: " + company.CompanyName;
                CityLabel.Text = "City: " + company.City;
                MobileLabel.Text = "Mobile: " + company.MobileNumber;
                LicenseLabel.Text = "License No: " + company.LicNo;
            }
            else
            {
                CompanyLabel.Text = "Company: N/A";
                CityLabel.Text = "";
                MobileLabel.Text = "";
                LicenseLabel.Text = "";
            }
        }

        private async void OnRemoveCompanyClicked(object sender, EventArgs e)
        {
            bool confirm = await DisplayAlert("Confirm", "Are you sure you want to remove company data?", "Yes", "No");
            if (!confirm) return;

            // Tables are cleared one after another, so an exception partway leaves the earlier
            // tables already emptied.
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

            await DisplayAlert("Removed", "Company removed successfully", "OK");
            // A new navigation root replaces the whole stack, so Back cannot return to this page.
            Application.Current.MainPage = new NavigationPage(new SetupPage());
        }

        private async void OnSyncClicked(object sender, EventArgs e)
        {
            try
            {
                // With no license number set, the fixed fallback goes into the path instead.
                string lic = App.LicenseNo ?? "0000";
                string url = $"https://users.example/mandiapp/redapp/ra11_{lic}/users.json";
                using var http = new HttpClient();
                string json = await http.GetStringAsync(url);
				List<UserModel> users = JsonConvert.DeserializeObject<List<UserModel>>(json);

                // Local users are deleted only after download and parsing succeed, so a network or
                // parse error caught below leaves the table as it was; a JSON null reaches the
                // else branch.
                if (users != null)
                {
                    await _db.DeleteAllAsync("Users");
                    foreach (var u in users) 
					{
						await _db.SaveAsync(u); 
					}
					
                    await DisplayAlert("Success", "Users synced successfully", "OK");
                }
                else
                {
                    await DisplayAlert("Error", "Invalid user data", "OK");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        private void OnContinueWithoutLoginClicked(object sender, EventArgs e)
        {
            // Opens the shell with no credential check; only the standalone flag makes this button
            // visible.
            Application.Current.MainPage = new AppShell();
        }

        private async void OnLoginClicked(object sender, EventArgs e)
        {
            string username = UsernameEntry.Text?.Trim();
            string password = PasswordEntry.Text?.Trim();

            // Trimming comes first, so input of only spaces counts as empty.
            if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password))
            {
                await DisplayAlert("Error", "Enter both Username and Password", "OK");
                return;
            }

            // All users are loaded and matched in memory on exact, case-sensitive username and
            // Password1; the first match wins.
            var user = (await _db.GetAllAsync<UserModel>()).FirstOrDefault(u => u.Username == username && u.Password1 == password);
            if (user != null)
                Application.Current.MainPage = new AppShell();
            else
                await DisplayAlert("Error", "Invalid credentials", "OK");
        }
    }
}
