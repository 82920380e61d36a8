// Stand-in for MAUI's Android activity base class (Microsoft.Maui.MauiAppCompatActivity): OnCreate
// creates the app's window and puts it on the phone's screen.
using Android.App;
using Android.OS;

namespace Microsoft.Maui;

public class MauiAppCompatActivity : Activity
{
    protected override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        var platformApp = IPlatformApplication.Current!;
        var context = Handset.Screen.CreateContext(platformApp.Services);
        var window = platformApp.Application.CreateWindow(new ActivationState(context));
        Handset.Screen.Attach((Microsoft.Maui.Controls.Window)window, context);
    }
}
