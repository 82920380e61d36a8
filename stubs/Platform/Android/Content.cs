// Stand-in for Android's Android.Content: Context (the system services a component asks for),
// Intent (the component it starts and the extras it carries) and the flags MainActivity and
// MyFirebaseMessagingService use; Android.Content.PM holds the [Activity] attribute's enums.
using Android.App;
using Android.OS;

namespace Android.Content
{
    public abstract class Context
    {
        public const string NotificationService = "notification";

        // The phone has one notification manager; other services are not asked for here.
        public object? GetSystemService(string name) =>
            name == NotificationService ? NotificationManager.Phone : null;
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x04000000,
        SingleTop = 0x20000000,
    }

    public class Intent
    {
        private Bundle? _extras;

        public Intent()
        {
        }

        public Intent(Context packageContext, Type type)
        {
            PackageContext = packageContext;
            ComponentType = type;
        }

        public Context? PackageContext { get; }

        // The activity class this intent starts.
        public Type? ComponentType { get; }

        public ActivityFlags Flags { get; private set; }

        // As on Android: null until an extra has been put.
        public Bundle? Extras => _extras;

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, string? value)
        {
            (_extras ??= new Bundle()).PutString(name, value);
            return this;
        }
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3,
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenLayout = 0x100,
        UiMode = 0x200,
        ScreenSize = 0x400,
        SmallestScreenSize = 0x800,
        Density = 0x1000,
    }
}
