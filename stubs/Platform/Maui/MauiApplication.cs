// Stand-in for MAUI's Android application base class (Microsoft.Maui.MauiApplication): OnCreate
// builds the app through CreateMauiApp, as on a phone, makes it IPlatformApplication.Current and
// creates the app's IApplication from its services.
using Android.App;
using Android.Runtime;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui;

public abstract class MauiApplication : Android.App.Application, IPlatformApplication
{
    protected MauiApplication(IntPtr handle, JniHandleOwnership ownership)
        : base(handle, ownership)
    {
    }

    public static MauiApplication Current { get; private set; } = null!;

    public IServiceProvider Services { get; protected set; } = null!;

    public IApplication Application { get; protected set; } = null!;

    protected abstract MauiApp CreateMauiApp();

    public override void OnCreate()
    {
        var mauiApp = CreateMauiApp();
        Services = mauiApp.Services;
        Current = this;
        IPlatformApplication.Current = this;
        Application = Services.GetRequiredService<IApplication>();
        base.OnCreate();
    }
}
