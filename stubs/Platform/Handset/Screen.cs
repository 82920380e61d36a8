// Stand-in for the phone's screen under MAUI: the window's platform side (a handler with the
// MauiContext), MAUI's alert/prompt subscription (the dialogs wait here for an answer), the popups
// shown over the page, and the page lifecycle a phone raises when a page is shown or left
// (Appearing, Disappearing, Loaded).
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Handlers;

namespace Handset;

public static class Screen
{
    private static readonly Type SubscriptionType =
        typeof(Window).Assembly.GetType("Microsoft.Maui.Controls.Platform.IAlertManagerSubscription", true)!;

    private static readonly List<object> _dialogs = new();
    private static readonly List<Popup> _popups = new();
    private static readonly HashSet<Page> _loaded = new();
    private static List<Page> _shown = new();

    public static Window? Window { get; private set; }

    // The open alerts, prompts and action sheets (AlertArguments, PromptArguments, ActionSheetArguments), oldest first.
    public static IReadOnlyList<object> Dialogs => _dialogs;

    // The pages on screen: the window's page (or its top modal page) down to the page in front.
    public static IReadOnlyList<Page> Shown => _shown;

    public static Page? CurrentPage => _shown.Count > 0 ? _shown[^1] : null;

    internal static int WaitingForUser => _dialogs.Count + _popups.Count;

    // The popups open over the page, newest last.
    public static IReadOnlyList<Popup> Popups => _popups;

    internal static void ShowPopup(Popup popup, Page page)
    {
        popup.Parent = page;
        _popups.Add(popup);
    }

    internal static void ClosePopup(Popup popup) => _popups.Remove(popup);

    // Gives the window its platform side, as the activity does when it creates the window.
    public static IMauiContext CreateContext(IServiceProvider appServices)
    {
        var subscription = DispatchProxy.Create(SubscriptionType, typeof(AlertSubscription));
        return new MauiContext(new WindowServices(appServices, SubscriptionType, subscription));
    }

    public static void Attach(Window window, IMauiContext context)
    {
        // A new activity (the app started again): the old window's pages leave the screen.
        foreach (var page in Enumerable.Reverse(_shown))
            page.SendDisappearing();
        _shown = new List<Page>();
        _dialogs.Clear();
        _popups.Clear();
        var handler = new WindowHandler();
        handler.SetMauiContext(context);
        window.Handler = handler;
        Window = window;
        Sync();
    }

    public static void AnswerAlert(bool accept) => Answer<AlertArguments>(a => a.SetResult(accept));

    public static void AnswerPrompt(string? text) => Answer<PromptArguments>(a => a.SetResult(text!));

    public static void AnswerActionSheet(string? button) => Answer<ActionSheetArguments>(a => a.SetResult(button!));

    private static void Answer<T>(Action<T> answer)
    {
        if (_dialogs.FirstOrDefault() is not T dialog)
            throw new InvalidOperationException($"no {typeof(T).Name.Replace("Arguments", "").ToLowerInvariant()} is open");
        _dialogs.RemoveAt(0);
        answer(dialog);
    }

    // Raises Disappearing on the pages that left the screen and Appearing (and, the first time,
    // Loaded) on the pages that came onto it.
    internal static void Sync()
    {
        if (Window?.Page == null)
            return;
        Subscribe(Window);
        var shown = new List<Page>();
        var page = Window.Navigation.ModalStack.LastOrDefault() ?? Window.Page;
        while (page != null)
        {
            shown.Add(page);
            page = page switch
            {
                Shell shell => ShellPage(shell),
                NavigationPage navigation => navigation.CurrentPage,
                TabbedPage tabbed => tabbed.CurrentPage,
                FlyoutPage flyout => flyout.Detail,
                _ => null,
            };
        }
        if (shown.SequenceEqual(_shown))
            return;
        var left = _shown.Where(p => !shown.Contains(p)).Reverse().ToList();
        var came = shown.Where(p => !_shown.Contains(p)).ToList();
        _shown = shown;
        foreach (var p in left)
            p.SendDisappearing();
        foreach (var p in came)
        {
            p.IsPlatformEnabled = true;
            p.SendAppearing();
            if (_loaded.Add(p))
                typeof(VisualElement).GetMethod("SendLoaded", BindingFlags.Instance | BindingFlags.NonPublic, Type.EmptyTypes)!.Invoke(p, null);
        }
    }

    internal static void Open(object dialog) => _dialogs.Add(dialog);

    // The page of the shell's current tab: the top of its stack, or its content, made from the
    // content template when the tab is first shown (as the platform's shell renderer does).
    private static Page? ShellPage(Shell shell)
    {
        var section = shell.CurrentItem?.CurrentItem;
        if (section == null)
            return null;
        if (section.Stack.Count > 1)
            return section.Stack[^1];
        return section.CurrentItem is IShellContentController content ? content.GetOrCreateContent() : null;
    }

    // The window's alert manager drops its subscription whenever the window's page changes; the
    // platform subscribes it again.
    private static void Subscribe(Window window)
    {
        var alertManager = typeof(Window).GetProperty("AlertManager", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(window)!;
        if (alertManager.GetType().GetProperty("Subscription")!.GetValue(alertManager) == null)
            alertManager.GetType().GetMethod("Subscribe")!.Invoke(alertManager, null);
    }

    // MAUI's internal alert subscription, made at run time for its internal interface.
    public class AlertSubscription : DispatchProxy
    {
        protected override object? Invoke(MethodInfo? targetMethod, object?[]? args)
        {
            if (targetMethod?.Name is "OnAlertRequested" or "OnPromptRequested" or "OnActionSheetRequested")
                Open(args![1]!);
            return null;
        }
    }

    private sealed class WindowHandler : ElementHandler<IWindow, object>
    {
        public WindowHandler() : base(new PropertyMapper<IWindow, WindowHandler>())
        {
        }

        protected override object CreatePlatformElement() => new();
    }

    // The window's services: the app's, plus the alert subscription a platform registers.
    private sealed class WindowServices : IKeyedServiceProvider
    {
        private readonly IServiceProvider _app;
        private readonly Type _type;
        private readonly object _subscription;

        public WindowServices(IServiceProvider app, Type type, object subscription)
        {
            _app = app;
            _type = type;
            _subscription = subscription;
        }

        public object? GetService(Type serviceType) => serviceType == _type ? _subscription : _app.GetService(serviceType);

        public object? GetKeyedService(Type serviceType, object? serviceKey) =>
            (_app as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey);

        public object GetRequiredKeyedService(Type serviceType, object? serviceKey) =>
            ((IKeyedServiceProvider)_app).GetRequiredKeyedService(serviceType, serviceKey);
    }
}
