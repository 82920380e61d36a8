/*
 * Decides which page the app opens on, using a settings record kept in a database file in the app
 * data folder. The database service is created lazily and shared through a static property. The
 * constructor forces it into being, shows a spinner page, then starts an async routine. That
 * routine reads the stored settings. If the licence is activated, it copies licence and company
 * details into static properties and Globals.BaseURI for the rest of the app, then opens either
 * PIN verification or the main shell. Otherwise it opens the setup page.
 */
using Microsoft.Maui.Platform;
using solver.mandi.app.ui.Pages;
using solver.mandi.shared.Helper;
using solver.mandi.shared.Models;
using solver.mandi.shared.Services;

namespace solver.mandi.app.ui
{
    public partial class App : Application
    {
        /// <summary>
        /// Backing field for Database; it stays null until the first read of that property and is
        /// then reused.
        /// </summary>
        private static DatabaseServices _database;
        public static string LicenseNo { get; set; }
        public static bool? isStandAlone { get; set; }
        public static string CompanyName { get; set; }
        public static string City { get; set; }
        public static string MobileNumber { get; set; }
        public static string UserRole { get; set; }
        public static string MandiApiBaseUrl { get; set; }

        public static DatabaseServices Database
        {
            get
            {
                if (_database == null)
                {
                    string dbPath = Path.Combine(FileSystem.AppDataDirectory, "RedAppDBe.db3");
                    _database = new DatabaseServices(dbPath);
                }
                return _database;
            }
        }
        public App()
        {
            InitializeComponent();

            // Reading the property here makes sure the database service exists before any page
            // touches it.
            var _ = Database; // Ensure database is initialized

            Serilog.Log.Information("Login form launching");

            // Placeholder spinner that stays visible until SetMainPageAsync replaces MainPage.
            MainPage = new ContentPage
            {
                Content = new ActivityIndicator { IsRunning = true }
            };

            // Run async logic to determine Main Page
            SetMainPageAsync();


        }

        /// <summary>
        /// Declared async void because the constructor cannot await it, so the page swap happens
        /// after the constructor has returned.
        /// </summary>
        private async void SetMainPageAsync()
        {
            // Only the first settings row counts; an empty table yields null and leads to the
            // setup page.
            var settings = (await Database.GetAllAsync<SettingsModel>()).FirstOrDefault();

            if (settings != null && settings.IsActivated)
            {
                // License is already activated
                LicenseNo = settings.LicNo;
                CompanyName = settings.CompanyName;
                City = settings.City;
                MobileNumber = settings.MobileNumber;
                isStandAlone = settings.IsStandAlone;
                // Standalone installs show their nature of business as the role; all others get
                // the fixed label.
                UserRole = settings.IsStandAlone ? settings.NatureOfBusiness : "Red Apple User";
                Globals.BaseURI = settings.url ?? "";

                // Security enabled with an empty PIN skips verification and opens the shell
                // directly.
                if (settings.SecurityEnabled && !string.IsNullOrEmpty(settings.PinCode))
                {
                    // Go to PIN Verification Page
                    MainPage = new PinVerificationPage(settings.PinCode);
                }
                else
                {
                    // Go straight to the main app
                    MainPage = new AppShell();
                }

            }
            else
            {
                // First time use: show configuration page
                MainPage = new NavigationPage(new SetupPage());
            }
        }


    }
}
