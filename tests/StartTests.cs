/*
 * Checks that start picks its first page from stored state. It shows setup when the app is not
 * activated, the PIN page when security is on, and otherwise the shell.
 */
using solver.mandi.shared.Models;

namespace solver.mandi.Tests;

public class StartTests
{
    [Fact] // job 1: start
    public void Start_shows_setup_then_pin_then_shell()
    {
        var screen = AppHost.Start();
        Assert.Equal("SetupPage", screen.Page!.GetType().Name);

        // The same settings change as the PIN seed, without extra rows.
        screen = AppHost.StartActivated(seed: async db =>
        {
            var s = (await db.GetAllAsync<SettingsModel>()).Single();
            s.SecurityEnabled = true;
            s.PinCode = "1234";
            await db.SaveAsync(s);
        });
        Assert.Equal("PinVerificationPage", screen.Page!.GetType().Name);

        screen = AppHost.StartActivated();
        Assert.Contains("tabs: [Dashboard]", screen.Render());
    }
}
