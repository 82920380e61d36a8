/*
 * Hosts the MAUI app as the launcher activity, exposes itself through the static Instance, starts
 * push-notification setup in the background, and passes the string extras of any launching or
 * re-delivered intent to FcmService's tap handler. Because LaunchMode is SingleTop, a notification
 * tap while the activity is on top arrives through OnNewIntent instead of OnCreate, so both paths
 * call the same handler.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Microsoft.Extensions.DependencyInjection;
using solver.mandi.app.ui.Services;

namespace solver.mandi.app.ui;

[Activity(
    Theme = "@style/Maui.SplashTheme",
    MainLauncher = true,
    // AdjustResize: pushes content up when keyboard opens — prevents popups/modals
    // from being hidden behind the soft keyboard.
    LaunchMode = LaunchMode.SingleTop,
    WindowSoftInputMode = SoftInput.AdjustResize,
    ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation
            | ConfigChanges.UiMode | ConfigChanges.ScreenLayout
            | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
public class MainActivity : MauiAppCompatActivity
{
    /// <summary>Singleton accessor for the running activity.</summary>
    public static MainActivity Instance { get; private set; } = null!;

    protected override void OnCreate(Bundle? savedInstanceState)
    {
        // Assigned before base.OnCreate, so Instance is already set while base creation runs.
        Instance = this;
        base.OnCreate(savedInstanceState);
        // Not awaited, so startup continues at once; InitFcmAsync swallows every exception, so a
        // failed setup never reaches this caller.
        _ = InitFcmAsync();
        HandleNotificationIntent(Intent);
    }

    protected override void OnNewIntent(Intent? intent)
    {
        base.OnNewIntent(intent);
        HandleNotificationIntent(intent);
    }

    private async Task InitFcmAsync()
    {
        try
        {
            // GetService returns null when FcmService is not registered, and initialization is
            // then skipped.
            var fcm = MauiProgram.Services.GetService<FcmService>();
            if (fcm != null)
                await fcm.InitializeAsync();
        }
        catch { }
    }

    private static void HandleNotificationIntent(Intent? intent)
    {
        if (intent?.Extras == null) return;
        var data = new Dictionary<string, string>();
        // Only string-valued extras are kept, because GetString yields null for other types; when
        // none remain, the handler is not called.
        foreach (var key in intent.Extras.KeySet() ?? new List<string>())
        {
            var val = intent.Extras.GetString(key);
            if (val != null) data[key] = val;
        }
        if (data.Count > 0)
            FcmService.HandleNotificationTappedAsync(data);
    }
}
