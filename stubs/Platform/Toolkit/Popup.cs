// Stand-in for CommunityToolkit.Maui's Popup and its ShowPopupAsync extension (the toolkit's XAML
// namespace maps to CommunityToolkit.Maui.Views): the popup's content is shown as a modal page
// over the page that opens it, and Close() takes it away and ends ShowPopupAsync.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]

namespace CommunityToolkit.Maui.Views;

public class Popup : ContentView
{
    private readonly TaskCompletionSource<object?> _closed = new();
    private ContentPage? _host;

    public Color? Color { get; set; }

    public bool CanBeDismissedByTappingOutsideOfPopup { get; set; } = true;

    internal Task<object?> Closed => _closed.Task;

    public async void Close()
    {
        if (!_closed.TrySetResult(null))
            return;
        if (_host?.Navigation.ModalStack.Contains(_host) == true)
            await _host.Navigation.PopModalAsync();
    }

    internal async Task ShowOn(Page page)
    {
        if (_closed.Task.IsCompleted)
            return;
        _host = new ContentPage { Content = this, BackgroundColor = Color };
        await page.Navigation.PushModalAsync(_host);
    }
}

public static class PopupExtensions
{
    public static async Task<object?> ShowPopupAsync(this Page page, Popup popup)
    {
        await popup.ShowOn(page);
        return await popup.Closed;
    }
}
