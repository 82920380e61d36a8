/*
 * Handles Firebase Cloud Messaging events. New tokens go to FcmService to be saved and registered.
 * Each incoming message is shown as a local notification whose tap opens MainActivity with the
 * message data copied into intent extras. MainActivity then reads those extras back and hands them
 * to FcmService.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Firebase.Messaging;
using solver.mandi.app.ui.Services;
using AndroidApp = Android.App.Application;

namespace solver.mandi.app.ui;

[Service(Exported = true), IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
[Register("com.elritia.solver.MyFirebaseMessagingService")]
public class MyFirebaseMessagingService : FirebaseMessagingService
{
    public override void OnNewToken(string token)
    {
        base.OnNewToken(token);
        // Fire-and-forget: the token task is not awaited, so its failures are not observed here.
        _ = FcmService.SaveAndRegisterTokenAsync(token);
    }

    public override void OnMessageReceived(RemoteMessage message)
    {
        base.OnMessageReceived(message);

        // Data-only messages carry no notification part, so they get this fixed title and an empty
        // body.
        var title = message.GetNotification()?.Title ?? "Mandi Rates Update";
        var body = message.GetNotification()?.Body ?? string.Empty;
        var data = message.Data ?? new Dictionary<string, string>();

        ShowLocalNotification(title, body, data);
    }

    private void ShowLocalNotification(string title, string body, IDictionary<string, string> data)
    {
        // Create notification channel for Android 8.0+
        if (OperatingSystem.IsAndroidVersionAtLeast(26))
        {
            // Runs on every message; re-creating an existing channel id only updates its name and
            // description and does not add a new channel.
            var channel = new NotificationChannel("mandi_rates_channel", "Mandi Rate Updates", NotificationImportance.Default);
            channel.Description = "Notifications for new mandi rates";
            var manager = (NotificationManager?)GetSystemService(NotificationService);
            manager?.CreateNotificationChannel(channel);
        }

        var intent = new Intent(this, typeof(MainActivity));
        // With SingleTop and ClearTop, a running MainActivity is brought forward and receives the
        // extras in OnNewIntent instead of being created again.
        intent.AddFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTop);
        foreach (var kv in data)
            intent.PutExtra(kv.Key, kv.Value);

        // Request code 0 plus UpdateCurrent reuse one pending intent and replace its extras with
        // the latest message; OneShot lets it fire once.
        var pending = PendingIntent.GetActivity(this, 0, intent,
            PendingIntentFlags.Immutable | PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent);

        var builder = new Notification.Builder(this, "mandi_rates_channel")
            .SetSmallIcon(Resource.Mipmap.appicon)
            .SetContentTitle(title)
            .SetContentText(body)
            .SetAutoCancel(true)
            .SetContentIntent(pending);

        var notificationManager = (NotificationManager?)GetSystemService(NotificationService);
        // The fixed id 1001 makes each new message replace the previous notification instead of
        // stacking.
        notificationManager?.Notify(1001, builder.Build());
    }
}
