// Stand-in for MAUI's MessagingCenter (internal in MAUI 10): subscribers register a callback for a
// message from a sender type; Send calls the callbacks of that message and sender type.
namespace Microsoft.Maui.Controls;

public static class MessagingCenter
{
    private static readonly List<(object Subscriber, string Message, Type Sender, Type Args, Delegate Callback)> _subscriptions = new();

    public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback)
        where TSender : class
    {
        lock (_subscriptions)
            _subscriptions.Add((subscriber, message, typeof(TSender), typeof(TArgs), callback));
    }

    public static void Unsubscribe<TSender, TArgs>(object subscriber, string message)
        where TSender : class
    {
        lock (_subscriptions)
            _subscriptions.RemoveAll(s => s.Subscriber == subscriber && s.Message == message
                && s.Sender == typeof(TSender) && s.Args == typeof(TArgs));
    }

    public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args)
        where TSender : class
    {
        List<Delegate> callbacks;
        lock (_subscriptions)
            callbacks = _subscriptions
                .Where(s => s.Message == message && s.Sender == typeof(TSender) && s.Args == typeof(TArgs))
                .Select(s => s.Callback).ToList();
        foreach (var callback in callbacks)
            ((Action<TSender, TArgs>)callback)(sender, args);
    }
}
