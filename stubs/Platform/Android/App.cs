// Stand-in for Android's Android.App as the app's Android classes call it: the manifest attributes
// ([Activity], [Application], [Service], [IntentFilter]), Application, Activity and Service, the
// Instrumentation calls by which the system runs an activity's callbacks, and notifications
// (channel, builder, manager, pending intent) shown on the phone's text screen.
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App;

[AttributeUsage(AttributeTargets.Class)]
public sealed class ActivityAttribute : Attribute
{
    public string? Theme { get; set; }
    public bool MainLauncher { get; set; }
    public LaunchMode LaunchMode { get; set; }
    public SoftInput WindowSoftInputMode { get; set; }
    public ConfigChanges ConfigurationChanges { get; set; }
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class ApplicationAttribute : Attribute
{
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class ServiceAttribute : Attribute
{
    public bool Exported { get; set; }
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class IntentFilterAttribute : Attribute
{
    public IntentFilterAttribute(string[] actions) => Actions = actions;

    public string[] Actions { get; }
}

public class Application : Context
{
    public Application(IntPtr javaReference, JniHandleOwnership transfer)
    {
    }

    public virtual void OnCreate()
    {
    }
}

public class Activity : Context
{
    // The activity on the phone's screen (the app has one).
    internal static Activity? Running { get; set; }

    // The intent that started the activity; a launcher start carries no extras.
    public Intent? Intent { get; set; } = new Intent();

    protected virtual void OnCreate(Bundle? savedInstanceState)
    {
    }

    protected virtual void OnNewIntent(Intent? intent)
    {
    }

    internal void PerformCreate(Bundle? savedInstanceState)
    {
        Running = this;
        OnCreate(savedInstanceState);
    }

    internal void PerformNewIntent(Intent? intent) => OnNewIntent(intent);
}

// What the system uses to drive an activity's lifecycle callbacks.
public class Instrumentation
{
    public void CallActivityOnCreate(Activity activity, Bundle? icicle) => activity.PerformCreate(icicle);

    public void CallActivityOnNewIntent(Activity activity, Intent? intent) => activity.PerformNewIntent(intent);
}

public class Service : Context
{
}

public enum NotificationImportance
{
    None = 0,
    Min = 1,
    Low = 2,
    Default = 3,
    High = 4,
}

public class NotificationChannel
{
    public NotificationChannel(string id, string name, NotificationImportance importance)
    {
        Id = id;
        Name = name;
        Importance = importance;
    }

    public string Id { get; }
    public string Name { get; }
    public NotificationImportance Importance { get; }
    public string? Description { get; set; }
}

[Flags]
public enum PendingIntentFlags
{
    OneShot = 0x40000000,
    Immutable = 0x04000000,
    UpdateCurrent = 0x08000000,
}

public class PendingIntent
{
    // The system's live pending intents by request code: as on Android, one asked for again with the same request
    // code and component (extras aside) is the one already there, its extras replaced only under UpdateCurrent.
    private static readonly List<(int RequestCode, PendingIntent Pending)> Live = new();

    private PendingIntent(Intent intent, PendingIntentFlags flags)
    {
        Intent = intent;
        Flags = flags;
    }

    public Intent Intent { get; private set; }
    public PendingIntentFlags Flags { get; }

    public static PendingIntent GetActivity(Context? context, int requestCode, Intent intent, PendingIntentFlags flags)
    {
        var live = Live.Find(p => p.RequestCode == requestCode && p.Pending.Intent.ComponentType == intent.ComponentType).Pending;
        if (live == null)
            Live.Add((requestCode, live = new PendingIntent(intent, flags)));
        else if (flags.HasFlag(PendingIntentFlags.UpdateCurrent))
            live.Intent = intent;
        return live;
    }

    // Starts the activity with the intent: the app's activity is single-top and already running,
    // so it receives the intent through OnNewIntent.
    public void Send()
    {
        if (Flags.HasFlag(PendingIntentFlags.OneShot))
            Live.RemoveAll(p => p.Pending == this);
        if (Activity.Running is { } activity && (Intent.ComponentType == null || Intent.ComponentType.IsInstanceOfType(activity)))
            new Instrumentation().CallActivityOnNewIntent(activity, Intent);
    }
}

public class Notification
{
    public string? ChannelId { get; private set; }
    public int SmallIcon { get; private set; }
    public string? Title { get; private set; }
    public string? Text { get; private set; }
    public bool AutoCancel { get; private set; }
    public PendingIntent? ContentIntent { get; private set; }

    public class Builder
    {
        private readonly Notification _notification = new();

        public Builder(Context context, string channelId) => _notification.ChannelId = channelId;

        public Builder SetSmallIcon(int icon)
        {
            _notification.SmallIcon = icon;
            return this;
        }

        public Builder SetContentTitle(string? title)
        {
            _notification.Title = title;
            return this;
        }

        public Builder SetContentText(string? text)
        {
            _notification.Text = text;
            return this;
        }

        public Builder SetAutoCancel(bool autoCancel)
        {
            _notification.AutoCancel = autoCancel;
            return this;
        }

        public Builder SetContentIntent(PendingIntent? intent)
        {
            _notification.ContentIntent = intent;
            return this;
        }

        public Notification Build() => _notification;
    }
}

public class NotificationManager
{
    internal static NotificationManager Phone { get; } = new();

    private readonly Dictionary<string, NotificationChannel> _channels = new();
    private readonly List<(int Id, Notification Notification)> _shown = new();

    // The notifications in the phone's shade, newest last.
    internal IReadOnlyList<(int Id, Notification Notification)> Shown => _shown;

    public void CreateNotificationChannel(NotificationChannel channel) => _channels[channel.Id] = channel;

    public void Notify(int id, Notification notification)
    {
        _shown.RemoveAll(n => n.Id == id);
        _shown.Add((id, notification));
        Handset.Phone.Print($"[notification] {notification.Title}: {notification.Text}");
    }

    public void Cancel(int id) => _shown.RemoveAll(n => n.Id == id);

    public void CancelAll() => _shown.Clear();
}
