// Stand-in for Firebase Cloud Messaging on Android (Firebase.Messaging): the service base class whose
// callbacks the push service calls with a new token or a message, and the message with its
// notification title/body and data.
using Android.App;

namespace Firebase.Messaging;

public class FirebaseMessagingService : Service
{
    public virtual void OnNewToken(string token)
    {
    }

    public virtual void OnMessageReceived(RemoteMessage message)
    {
    }
}

public class RemoteMessage
{
    private readonly Notification? _notification;

    // What the push service delivers: a notification part (title, body) and the data pairs.
    public RemoteMessage(string? title, string? body, IDictionary<string, string> data)
    {
        if (title != null || body != null)
            _notification = new Notification(title, body);
        Data = data;
    }

    public IDictionary<string, string> Data { get; }

    public Notification? GetNotification() => _notification;

    public class Notification
    {
        public Notification(string? title, string? body)
        {
            Title = title;
            Body = body;
        }

        public string? Title { get; }
        public string? Body { get; }
    }
}
