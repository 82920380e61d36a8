// Stand-in for CommunityToolkit.Maui's Popup and its ShowPopupAsync extension (the toolkit's XAML
// namespace maps to CommunityToolkit.Maui.Views): as the toolkit's dialog on a phone, the popup's
// content is shown over the page that opens it (the page stays on screen and gets no Disappearing),
// and Close() takes it away and ends ShowPopupAsync.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]

namespace CommunityToolkit.Maui.Views;

public class Popup : ContentView
{
    private readonly TaskCompletionSource<object?> _closed = new();

    public Color? Color { get; set; }

    public bool CanBeDismissedByTappingOutsideOfPopup { get; set; } = true;

    internal Task<object?> Closed => _closed.Task;

    public void Close()
    {
        if (_closed.TrySetResult(null))
            Handset.Screen.ClosePopup(this);
    }

    internal void ShowOn(Page page)
    {
        if (!_closed.Task.IsCompleted)
            Handset.Screen.ShowPopup(this, page);
    }
}

public static class PopupExtensions
{
    public static Task<object?> ShowPopupAsync(this Page page, Popup popup)
    {
        popup.ShowOn(page);
        return popup.Closed;
    }
}
