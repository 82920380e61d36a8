// Stand-in for the phone itself: it starts the main thread and puts the phone's services where
// MAUI looks for them (dispatcher, Essentials' file system, secure storage, launcher, share and
// main thread), keeps one data folder for the app, prints what the phone shows outside the app
// (notifications, launcher, share) and opens a notification when it is tapped.
using System.Reflection;
using Android.App;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Storage;

namespace Handset;

public static class Phone
{
    private static readonly List<string> _printed = new();

    public static Looper Looper { get; private set; } = null!;

    // The folder that holds the app's data: files/ (AppDataDirectory), cache/, secure-storage.json.
    public static string DataFolder { get; private set; } = "";

    // Where the phone's prints go besides Printed (the text screen's output).
    public static TextWriter Out { get; set; } = Console.Out;

    public static IReadOnlyList<string> Printed
    {
        get
        {
            lock (_printed)
                return _printed.ToList();
        }
    }

    public static void Print(string line)
    {
        lock (_printed)
            _printed.Add(line);
        Out.WriteLine(line);
    }

    public static void Start(string dataFolder)
    {
        DataFolder = Directory.CreateDirectory(dataFolder).FullName;
        if (Looper == null)
        {
            Looper = new Looper();
            Looper.AfterWork += Screen.Sync;
            Looper.WaitingForUser = () => Screen.WaitingForUser;
        }
        Looper.Forget();
        NotificationManager.Phone.CancelAll();
        DispatcherProvider.SetCurrent(Looper);
        SetDefault(typeof(FileSystem), "SetCurrent", new PhoneFileSystem(DataFolder));
        SetDefault(typeof(SecureStorage), "SetDefault", new PhoneSecureStorage(DataFolder));
        SetDefault(typeof(Launcher), "SetDefault", new PhoneLauncher());
        SetDefault(typeof(Share), "SetDefault", new PhoneShare());
        SetDefault(typeof(MainThread), "SetCustomImplementation",
            new Func<bool>(() => !Looper.IsDispatchRequired), new Action<Action>(a => Looper.Dispatch(a)));
    }

    // The notifications in the shade, newest last.
    public static IReadOnlyList<Notification> Notifications =>
        NotificationManager.Phone.Shown.Select(n => n.Notification).ToList();

    // Taps the newest notification: its pending intent is sent; an auto-cancel one leaves the shade.
    public static bool OpenNotification()
    {
        if (NotificationManager.Phone.Shown.Count == 0)
            return false;
        var (id, notification) = NotificationManager.Phone.Shown[^1];
        if (notification.AutoCancel)
            NotificationManager.Phone.Cancel(id);
        notification.ContentIntent?.Send();
        return true;
    }

    // Essentials keeps its setters internal: the host sets them as a platform would.
    private static void SetDefault(Type type, string method, params object[] args) =>
        type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!.Invoke(null, args);
}
