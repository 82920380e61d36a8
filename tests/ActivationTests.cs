/*
 * Drives the app's activation screens end to end on a TextScreen started by AppHost: it types into
 * named views, taps buttons, then checks the alert text, the saved SettingsModel and UserModel
 * rows and the page in front. Each test starts a new phone on a new data folder, optionally
 * seeded, so every saved row comes from that test alone. The request log belongs to the shared
 * servers object and outlives single tests, so Logged counts are compared with a baseline taken in
 * the same test. Alert must be called only while an alert is showing, because it reads the alert
 * and then dismisses it.
 */
using Device;
using Handset;
using Microsoft.Maui.Controls.Internals;
using solver.mandi.app.ui.Pages;
using solver.mandi.shared.Models;
using static solver.mandi.Tests.AppHost;

namespace solver.mandi.Tests;

public class ActivationTests
{
    // Puts a page in front as the app does when it opens its own setup pages (a new NavigationPage as MainPage);
    // used for the pages that nothing in the app opens yet, and for the login page that only they open.
    internal static void ShowAsMainPage(TextScreen screen, Func<Page> page)
    {
        // The page is built and set inside the looper's Invoke, and WaitIdle runs after it, so the
        // new page is in front before the caller starts typing into it.
        Phone.Looper.Invoke(() => Application.Current!.MainPage = new NavigationPage(page()));
        screen.WaitIdle();
    }

    // The alert in front: its text is returned and it is answered with OK.
    internal static string Alert(TextScreen screen)
    {
        // IsType fails the test if no dialog is showing (FirstOrDefault gives null) or if the
        // first one is not an alert. The alert is read before Answer, so its title and message are
        // still at hand after it is dismissed.
        var alert = Assert.IsType<AlertArguments>(Screen.Dialogs.FirstOrDefault());
        screen.Answer("OK");
        // For example, "Error" and "Invalid OTP. Please try again." give "Error: Invalid OTP.
        // Please try again.", the form every assertion here compares against.
        return $"{alert.Title}: {alert.Message}";
    }

    // A view of the page in front, by name (Find looks among the lines of the last render).

    static int Logged(string request)
    {
        var log = Path.Combine(AppHost.Servers.StateDir, "requests.log");
        // Counts log lines that contain the request text, and gives 0 before the log file exists.
        // A count taken before a tap and one taken after it therefore differ by the number of
        // matching requests made in between.
        return File.Exists(log) ? File.ReadLines(log).Count(l => l.Contains(request)) : 0;
    }

    /// <summary>
    /// Fills only the setup form's company details. The OTP and licence fields stay untouched, and
    /// an empty company can be passed to reach the app's own checks.
    /// </summary>
    static void FillSetup(TextScreen screen, string company, string mobile)
    {
        screen.Type("CompanyNameEntry", company);
        screen.Type("AddressEntry", "Shop 12, Fruit Market");
        screen.Type("CityEntry", "Azadpur");
        screen.Pick("NatureOfBusinessPicker", "Retailer");
        screen.Type("MobileEntry", mobile);
    }

    [Fact] // job 2: standalone activation
    public void Standalone_activation_fills_the_code_itself_saves_the_settings_and_opens_the_shell()
    {
        var screen = AppHost.Start();
        FillSetup(screen, "Sharma Fruits", "9876543210");
        // The baseline is taken before Send OTP, so the check below expects exactly one new
        // refused registration, whatever earlier tests logged.
        var refused = Logged("POST api.example/mandiapp/registerstandalone.php -> 403");

        screen.Tap("Send OTP");
        Assert.Equal(refused + 1, Logged("POST api.example/mandiapp/registerstandalone.php -> 403"));
        // Even though the server refused, the code entry holds four characters from A–Z and 2–9,
        // so Verify can go ahead with that code.
        Assert.Matches("^[A-Z2-9]{4}$", View<Entry>(screen, "OtpEntry").Text);
        screen.Tap("Verify");
        screen.Tap("ActivateStandaloneBtn");

        // Single requires exactly one settings row, so the activation did not save twice.
        var s = AppHost.All<SettingsModel>().Single();
        Assert.Equal(("STANDALONE", "Sharma Fruits", "Azadpur", "9876543210", "Retailer", true, true),
            (s.LicNo, s.CompanyName, s.City, s.MobileNumber, s.NatureOfBusiness, s.IsActivated, s.IsStandAlone));
        Assert.Contains("tabs: [Dashboard]", screen.Render());
    }

    [Fact]
    public void Standalone_activation_refuses_short_mobile_missing_details_wrong_code_and_a_company_cleared_after_verifying()
    {
        var screen = AppHost.Start();
        // The company is empty and the mobile number is short, yet the first alert is about the
        // mobile number. This shows the mobile number is checked before the other details.
        FillSetup(screen, "", "98765");
        screen.Tap("Send OTP");
        Assert.Equal("Error: Enter a valid 10-digit mobile number.", Alert(screen));
        screen.Type("MobileEntry", "9876543210");
        screen.Tap("Send OTP");
        Assert.Equal("Error: Please fill Company Name, City, and Nature of Business first.", Alert(screen));

        screen.Type("CompanyNameEntry", "Sharma Fruits");
        screen.Tap("Send OTP");
        var code = View<Entry>(screen, "OtpEntry").Text;
        // Whatever code was filled in, the text typed here differs from it: AAAA becomes BBBB, and
        // anything else becomes AAAA.
        screen.Type("OtpEntry", code == "AAAA" ? "BBBB" : "AAAA");
        screen.Tap("Verify");
        Assert.Equal("Error: Invalid OTP. Please try again.", Alert(screen));
        Assert.False(View<Button>(screen, "ActivateStandaloneBtn").IsEnabled);

        screen.Type("OtpEntry", code);
        screen.Tap("Verify");
        // After a successful verify, a company name of one space is still refused at activation
        // time, so the name is checked again when activating.
        screen.Type("CompanyNameEntry", " ");
        screen.Tap("ActivateStandaloneBtn");
        Assert.Equal("Error: Company name and city are required.", Alert(screen));
        Assert.Empty(AppHost.All<SettingsModel>());
        Assert.Equal("SetupPage", screen.Page!.GetType().Name);
    }

    [Fact] // job 3: licence activation
    public void Connect_to_software_is_refused_by_the_licence_server_and_saves_nothing()
    {
        var screen = AppHost.Start();
        screen.Type("LicenseNoEntry", AppHost.Licence);
        screen.Tap("ConnectBtn");
        // With only the licence number typed, the missing partner code is reported before any
        // licence check.
        Assert.Equal("Error: Enter both License No. and Partner Code", Alert(screen));

        screen.Type("PartnerCodeEntry", "P-77");
        screen.Tap("ConnectBtn");
        Assert.Equal("Error: Invalid License Number", Alert(screen));
        Assert.Empty(AppHost.All<SettingsModel>());
        Assert.Equal("SetupPage", screen.Page!.GetType().Name);
        var connect = View<Button>(screen, "ConnectBtn");
        // After the refusal, the button's text and enabled state are back to their idle values, so
        // the user can try again.
        Assert.Equal(("⇄  Connect to Software", true), (connect.Text, connect.IsEnabled));
    }

    [Fact]
    public void Every_licence_page_is_refused_with_its_own_message_and_the_demo_settings_stay()
    {
        // Seeds an activated demo company with five customers. Adding a sixth customer later
        // reaches the demo limit and opens the licence page.
        var screen = AppHost.Start(async db =>
        {
            await db.SaveAsync(new SettingsModel { LicNo = "DEMO", PartnerCode = "DEMO", CompanyName = "Demo Co", IsActivated = true, IsStandAlone = true, url = "" });
            for (var i = 1; i <= 5; i++)
                await db.SaveAsync(new AccountModel { AccountID = i, AccountName = "Customer " + i });
        });
        // Checks that the single settings row still holds the seeded demo licence, company and
        // activation flag.
        void StillDemo() => Assert.Equal(("DEMO", "Demo Co", true), AppHost.All<SettingsModel>().Select(s => (s.LicNo, s.CompanyName, s.IsActivated)).Single());

        // The Connect page, as the dashboard's Pull from PC opens it when standalone (that button is hidden then).
        Phone.Looper.Invoke(() => screen.Page!.Navigation.PushModalAsync(new NavigationPage(new ConnectToPCPage())));
        screen.WaitIdle();
        screen.Type("LicenseNoEntry", AppHost.Licence);
        screen.Type("PartnerCodeEntry", "P-77");
        screen.Tap("ConnectBtn");
        Assert.Equal("Error: Invalid License Number.", Alert(screen));
        StillDemo();
        Assert.Equal("ConnectToPCPage", screen.Page!.GetType().Name);
        screen.Tap("Cancel");

        // Masters → Add Customer past the demo limit: the licence page.
        screen.Tab("Masters");
        screen.Tap("Add Customer");
        screen.Type("accountNameEntry", "Sixth");
        screen.Type("mobileEntry", "9000000006");
        screen.Type("accountsGroupNameEntry", "Sundry Debtors");
        screen.Type("balanceEntry", "0");
        screen.Tap("Save");
        Assert.Equal("Demo Period Completed: Register Your App Now.", Alert(screen));
        Assert.Equal("CompanyLicensePage", screen.Page!.GetType().Name);
        screen.Type("LicenseEntry", AppHost.Licence);
        screen.Type("PartnerEntry", "P-77");
        screen.Tap("Activate");
        Assert.Equal("Error: License no. is not working'", Alert(screen));
        StillDemo();
        // The refused sixth customer was not saved: the count stays at the five seeded rows.
        Assert.Equal(5, AppHost.All<AccountModel>().Count);

        // The PC-software licence page (nothing in the app opens it yet).
        ShowAsMainPage(screen, () => new LicensePage());
        screen.Type("LicenseEntry", AppHost.Licence);
        screen.Type("PartnerEntry", "P-77");
        screen.Tap("Activate");
        Assert.Equal("Error: Invalid response from server", Alert(screen));
        StillDemo();
        Assert.Equal("LicensePage", screen.Page!.GetType().Name);
    }

    /// <summary>
    /// The password is a parameter so that one test can leave it empty and another can pad it with
    /// spaces.
    /// </summary>
    static void FillCompanyInfo(TextScreen screen, string password)
    {
        screen.Type("CompanyName", "Gupta Sabzi");
        screen.Type("AddressName", "Gate 4");
        screen.Type("CityName", "Okhla");
        screen.Type("MobileNumber", "9811111111");
        screen.Type("UserName", "gupta");
        screen.Type("Password", password);
    }

    [Fact] // job 4: demo registration
    public void Demo_registration_saves_demo_settings_and_one_user_and_opens_the_login_screen()
    {
        // The seeded user must be gone after registration, because exactly one user is expected
        // below.
        var screen = AppHost.Start(db => db.SaveAsync(new UserModel { Username = "old", Password1 = "old" }));
        ShowAsMainPage(screen, () => new CompanyInfoPage());
        FillCompanyInfo(screen, " secret ");
        screen.Tap("Continue in Demo Mode");
        Assert.Equal("Success: Thanks for Registering, Continue this app in Demo Mode", Alert(screen));

        var s = AppHost.All<SettingsModel>().Single();
        Assert.Equal(("DEMO", "Gupta Sabzi", "Okhla", true, true), (s.LicNo, s.CompanyName, s.City, s.IsActivated, s.IsStandAlone));
        // The password was typed as " secret " and is saved trimmed, as "secret".
        Assert.Equal(("gupta", "secret"), AppHost.All<UserModel>().Select(u => (u.Username, u.Password1)).Single());
        Assert.Equal("LoginPage", screen.Page!.GetType().Name);
        Assert.Contains("Company: Gupta Sabzi", screen.Render());
    }

    [Fact]
    public void Demo_registration_needs_every_field_and_its_licence_button_opens_the_licence_page()
    {
        var screen = AppHost.Start();
        ShowAsMainPage(screen, () => new CompanyInfoPage());
        // An empty password alone is enough for the "all fields" refusal, and nothing is saved.
        FillCompanyInfo(screen, "");
        screen.Tap("Continue in Demo Mode");
        Assert.Equal("Error: All fields are required", Alert(screen));
        Assert.Empty(AppHost.All<SettingsModel>());
        Assert.Empty(AppHost.All<UserModel>());

        screen.Type("Password", "secret");
        // Once every field is filled, the licence button still saves demo settings before it opens
        // CompanyLicensePage, as the last check confirms.
        screen.Tap("Activate with License no.");
        Assert.Equal("Success: Thanks for Registering, Please Enter App license no. and partner code", Alert(screen));
        Assert.Equal("CompanyLicensePage", screen.Page!.GetType().Name);
        Assert.Equal("DEMO", AppHost.All<SettingsModel>().Single().LicNo);
    }
}
