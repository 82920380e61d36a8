/*
 * Drives the app through a text-rendered screen to check its login, PIN, security settings and
 * company-removal flows. Each test starts an activated app from AppHost, optionally seeding the
 * database through a callback. It then taps, types and answers dialogs on the TextScreen, and
 * asserts on the rendered text, the current page type and the stored rows. WithPin switches
 * security on so that start lands on the PIN page. Restart reopens the app over the stored data,
 * so a saved setting can be checked at the next start.
 */
using Device;
using Handset;
using solver.mandi.app.ui.Pages;
using solver.mandi.shared.Models;
using static solver.mandi.Tests.ActivationTests;
using static solver.mandi.Tests.AppHost;

namespace solver.mandi.Tests;

public class SecurityTests
{
    /// <summary>
    /// Returns a seed callback that reads the one settings row and switches security on with the
    /// given PIN. Single throws if there are zero or several rows. It also adds one account with
    /// one ledger row, so the reset tests can check that those tables are emptied too.
    /// </summary>
    static Func<solver.mandi.shared.Services.DatabaseServices, Task> WithPin(string pin) => async db =>
    {
        var s = (await db.GetAllAsync<SettingsModel>()).Single();
        s.SecurityEnabled = true;
        s.PinCode = pin;
        await db.SaveAsync(s);
        await db.SaveAsync(new AccountModel { AccountID = 1, AccountName = "Raju" });
        await db.SaveAsync(new CustomerLedgerModel { AccountID = 1, particulars = "Sale", dr = "500", MainID = 1 });
    };

    /// <summary>
    /// Taps one button per character, so "2580" is four taps, and each "⌫" character taps the
    /// delete key.
    /// </summary>
    static void Keys(TextScreen screen, string keys)
    {
        foreach (var key in keys)
            screen.Tap(key.ToString());
    }

    /// <summary>
    /// Compares pages by type name so that assertions read as plain strings; the ! assumes a page
    /// is already shown.
    /// </summary>
    static string Page(TextScreen screen) => screen.Page!.GetType().Name;

    /// <summary>
    /// The shell counts as open when the rendered text shows the tab bar with its Dashboard tab.
    /// </summary>
    static bool Shell(TextScreen screen) => screen.Render().Contains("tabs: [Dashboard]");

    [Fact] // job 5: login
    public void Login_opens_the_shell_for_a_saved_user_and_refuses_a_wrong_password()
    {
        // Seeds a user row so that a username and password have something to match.
        var screen = AppHost.StartActivated(seed: db => db.SaveAsync(new UserModel { Username = "gupta", Password1 = "secret" }));
        ShowAsMainPage(screen, () => new LoginPage());
        Assert.Contains("Company: Test Traders", screen.Render());

        screen.Type("UsernameEntry", "gupta");
        screen.Type("PasswordEntry", "wrong");
        screen.Tap("Login");
        // A wrong password must raise the error alert and leave the login page in place.
        Assert.Equal("Error: Invalid credentials", Alert(screen));
        Assert.Equal("LoginPage", Page(screen));

        screen.Type("PasswordEntry", "secret");
        screen.Tap("Login");
        Assert.True(Shell(screen));
    }

    [Fact]
    public void Login_behind_a_pc_licence_syncs_the_portals_users_and_logs_in_as_one_of_them()
    {
        // With standAlone false the login page must hide Continue without Login. Sync Users
        // replaces the stored users, so the seeded user is gone afterwards and only the two synced
        // names remain.
        var screen = AppHost.StartActivated(standAlone: false, seed: db => db.SaveAsync(new UserModel { Username = "gupta", Password1 = "secret" }));
        ShowAsMainPage(screen, () => new LoginPage());
        Assert.DoesNotContain("<Continue without Login>", screen.Render());

        screen.Tap("Sync Users");
        Assert.Equal("Success: Users synced successfully", Alert(screen));
        // Order() sorts the names so the assertion does not depend on storage order.
        Assert.Equal(new[] { "ramesh", "suresh" }, AppHost.All<UserModel>().Select(u => u.Username).Order());

        screen.Type("UsernameEntry", "ramesh");
        screen.Type("PasswordEntry", "ramesh@123");
        screen.Tap("Login");
        Assert.True(Shell(screen));
    }

    [Fact]
    public void Login_standalone_continues_without_login_and_removing_the_company_clears_its_tables()
    {
        var screen = AppHost.StartActivated(seed: async db =>
        {
            await db.SaveAsync(new AccountModel { AccountID = 1, AccountName = "Raju" });
            await db.SaveAsync(new SaleModel { AccountID = 1, EntryDate = DateTime.Today, NetAmount = 500 });
            await db.SaveAsync(new CustomerLedgerModel { AccountID = 1, particulars = "Sale", dr = "500", MainID = 1 });
            await db.SaveAsync(new UserModel { Username = "gupta", Password1 = "secret" });
        });
        ShowAsMainPage(screen, () => new LoginPage());
        // Standalone is the reverse case: Sync Users is hidden and Continue without Login is
        // shown.
        Assert.DoesNotContain("<Sync Users>", screen.Render());
        screen.Tap("Continue without Login");
        Assert.True(Shell(screen));

        // The login page is shown again to reach Remove Company. Answering No first checks that
        // declining deletes nothing.
        ShowAsMainPage(screen, () => new LoginPage());
        screen.Tap("Remove Company");
        screen.Answer("No");
        Assert.Single(AppHost.All<SettingsModel>());
        screen.Tap("Remove Company");
        screen.Answer("Yes");
        Assert.Equal("Removed: Company removed successfully", Alert(screen));
        Assert.Equal("SetupPage", Page(screen));
        // Every table seeded above must be emptied, not only the settings row.
        Assert.Empty(AppHost.All<SettingsModel>());
        Assert.Empty(AppHost.All<AccountModel>());
        Assert.Empty(AppHost.All<SaleModel>());
        Assert.Empty(AppHost.All<CustomerLedgerModel>());
        Assert.Empty(AppHost.All<UserModel>());
    }

    [Fact] // job 6: PIN
    public void The_right_PIN_opens_the_shell()
    {
        // With security on, start goes straight to the PIN page, and the fourth digit opens the
        // shell without a separate submit tap.
        var screen = AppHost.StartActivated(seed: WithPin("2580"));
        Assert.Equal("PinVerificationPage", Page(screen));
        Keys(screen, "2580");
        Assert.True(Shell(screen));
    }

    [Fact]
    public void A_wrong_PIN_shows_the_error_and_starts_again_delete_takes_back_a_digit_and_forgot_PIN_resets_to_setup()
    {
        var screen = AppHost.StartActivated(seed: WithPin("2580"));
        // The fourth digit triggers the check; a wrong PIN shows the error and keeps the PIN page.
        Keys(screen, "2581");
        Assert.Contains("Incorrect PIN. Please try again.", screen.Render());
        Assert.Equal("PinVerificationPage", Page(screen));

        // The first digit of the next attempt clears the error message.
        Keys(screen, "2");
        Assert.DoesNotContain("Incorrect PIN", screen.Render());
        // Typing 5 and 9 gives "259", two deletes leave "2", then 5, 8 and 0 make "2580", which
        // opens the shell.
        Keys(screen, "59⌫⌫580");
        Assert.True(Shell(screen));

        // Restart keeps the stored PIN, so the new screen is the PIN page again, where Forgot PIN?
        // is offered.
        screen = AppHost.Restart();
        screen.Tap("Forgot PIN?");
        // Cancel must leave the settings row in place; only "Yes, Reset" wipes the stored data and
        // returns to setup.
        screen.Answer("Cancel");
        Assert.Single(AppHost.All<SettingsModel>());
        screen.Tap("Forgot PIN?");
        screen.Answer("Yes, Reset");
        Assert.Equal("SetupPage", Page(screen));
        Assert.Empty(AppHost.All<SettingsModel>());
        Assert.Empty(AppHost.All<AccountModel>());
        Assert.Empty(AppHost.All<CustomerLedgerModel>());
    }

    /// <summary>
    /// With no PIN there is no seed, so the app opens straight into the shell. With a PIN the seed
    /// turns security on, and the digits are entered to get past the PIN page before Profile is
    /// tapped.
    /// </summary>
    static TextScreen OpenSecuritySettings(string? pin = null)
    {
        var screen = AppHost.StartActivated(seed: pin == null ? null : WithPin(pin));
        if (pin != null)
            Keys(screen, pin);
        screen.Tap("👤 Profile");
        Assert.Equal("SecuritySettingsPage", Page(screen));
        return screen;
    }

    /// <summary>
    /// Fills both PIN fields and saves; the page reports the outcome in PinStatusLabel rather than
    /// in an alert.
    /// </summary>
    static void SavePin(TextScreen screen, string pin, string confirm)
    {
        screen.Type("PinEntry", pin);
        screen.Type("ConfirmPinEntry", confirm);
        screen.Tap("Save");
    }

    [Fact] // job 7: security settings
    public void Security_settings_show_the_company_and_a_saved_PIN_is_asked_at_the_next_start()
    {
        var screen = OpenSecuritySettings();
        var render = screen.Render();
        // Rendered values appear in double quotes, hence the escaped quotes.
        Assert.Contains("\"Test Traders\"", render);
        Assert.Contains("\"Azadpur\"", render);
        Assert.Contains("\"Standalone\"", render);

        // With no PIN seeded the switch starts off, so it is turned on before saving.
        screen.Toggle("PinSwitch");
        SavePin(screen, "1357", "1357");
        Assert.Equal("PIN saved successfully.", View<Label>(screen, "PinStatusLabel").Text);
        // Saving writes both the enabled flag and the PIN to the single settings row.
        Assert.Equal((true, "1357"), AppHost.All<SettingsModel>().Select(s => (s.SecurityEnabled, s.PinCode)).Single());

        screen = AppHost.Restart();
        Assert.Equal("PinVerificationPage", Page(screen));
        Keys(screen, "1357");
        Assert.True(Shell(screen));
    }

    [Fact]
    public void Security_settings_refuse_a_short_or_mismatched_PIN_switching_off_disables_it_and_reset_returns_to_setup()
    {
        var screen = OpenSecuritySettings("2580");
        // A seeded PIN shows as the switch already on.
        Assert.True(View<Switch>(screen, "PinSwitch").IsToggled);

        // Three digits and a mismatched confirmation are both refused, and neither changes the
        // stored PIN.
        SavePin(screen, "123", "123");
        Assert.Equal("PIN must be exactly 4 digits.", View<Label>(screen, "PinStatusLabel").Text);
        SavePin(screen, "1234", "1243");
        Assert.Equal("PINs do not match.", View<Label>(screen, "PinStatusLabel").Text);
        Assert.Equal("2580", AppHost.All<SettingsModel>().Single().PinCode);

        // Switching off saves at once: the flag goes false, the PIN goes null, and the PIN fields
        // disappear.
        screen.Toggle("PinSwitch");
        Assert.Equal((false, null), AppHost.All<SettingsModel>().Select(s => (s.SecurityEnabled, s.PinCode)).Single());
        Assert.DoesNotContain("New PIN", screen.Render());

        screen.Tap("Remove Company & Reset App");
        screen.Answer("Cancel");
        Assert.Single(AppHost.All<SettingsModel>());
        screen.Tap("Remove Company & Reset App");
        screen.Answer("Yes, Reset");
        Assert.Equal("SetupPage", Page(screen));
        Assert.Empty(AppHost.All<SettingsModel>());
        Assert.Empty(AppHost.All<AccountModel>());
        Assert.Empty(AppHost.All<CustomerLedgerModel>());
        // A restart after the reset still lands on setup, so the reset is stored rather than only
        // navigated.
        Assert.Equal("SetupPage", Page(AppHost.Restart()));
    }

    /// <summary>
    /// Seeds an account with a receipt and its ledger row plus an item. It then pushes the company
    /// profile page as a modal through Phone.Looper.Invoke.
    /// </summary>
    static TextScreen OpenCompanyProfile()
    {
        var screen = AppHost.StartActivated(seed: async db =>
        {
            await db.SaveAsync(new AccountModel { AccountID = 1, AccountName = "Raju" });
            await db.SaveAsync(new ReceiptModel { AccountID = 1, EntryDate = DateTime.Today, Amount = 300 });
            await db.SaveAsync(new CustomerLedgerModel { AccountID = 1, particulars = "Receipt", cr = "300", MainID = 1 });
            await db.SaveAsync(new ItemModel { ItemName = "Apple" });
        });
        // Nothing in the app opens this page yet; its close button pops a modal page.
        Phone.Looper.Invoke(() => screen.Page!.Navigation.PushModalAsync(new CompanyProfilePage()));
        // Lets the push finish before the test renders or taps.
        screen.WaitIdle();
        return screen;
    }

    [Fact] // job 8: company profile
    public void Company_profile_shows_the_details_and_removes_the_company_after_two_confirmations()
    {
        var screen = OpenCompanyProfile();
        var render = screen.Render();
        // Each value is matched inside quotes, so it must appear as a whole rendered value.
        foreach (var shown in new[] { "Test Traders", "Azadpur", "9876543210", "STANDALONE", "Stand Alone" })
            Assert.Contains($"\"{shown}\"", render);

        screen.Tap("Remove Company");
        // Removal needs two answers: a confirmation, then a code typed into a prompt.
        screen.Answer("Yes, Continue");
        screen.Answer("123456789");
        Assert.Equal("Removed: Company data removed successfully.", Alert(screen));
        Assert.Equal("SetupPage", Page(screen));
        Assert.Empty(AppHost.All<SettingsModel>());
        Assert.Empty(AppHost.All<AccountModel>());
        Assert.Empty(AppHost.All<ReceiptModel>());
        Assert.Empty(AppHost.All<CustomerLedgerModel>());   // else the next company's first customer (AccountID 1) inherits them
        Assert.Empty(AppHost.All<ItemModel>());
    }

    [Fact]
    public void Company_profile_keeps_everything_when_the_typed_code_is_wrong()
    {
        var screen = OpenCompanyProfile();
        screen.Tap("Remove Company");
        screen.Answer("Yes, Continue");
        // A code other than the one accepted in the test above cancels the removal: every table
        // keeps its rows and the page stays open.
        screen.Answer("12345678");
        Assert.Equal("Cancelled: Incorrect code. Company data not removed.", Alert(screen));
        Assert.Single(AppHost.All<SettingsModel>());
        Assert.Single(AppHost.All<ReceiptModel>());
        Assert.Equal("CompanyProfilePage", Page(screen));
    }
}
