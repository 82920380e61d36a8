/*
 * When the rates page disappears, it drops its city-filter subscription and then removes itself
 * from the Shell navigation stack, at most once.
 */
using solver.mandi.app.ui.Services;
using System.Linq;

namespace solver.mandi.app.ui.Pages;

public partial class MandiRatesPage : ContentPage
{
    protected override async void OnDisappearing()
    {
        base.OnDisappearing();

        MessagingCenter.Unsubscribe<FcmService, string>(this, "ApplyCityFilter");

        if (_cleanedUp) return;
        var shell = Shell.Current;
        // Nothing is removed if the page is no longer on the stack.
        if (shell?.Navigation?.NavigationStack?.Contains(this) != true) return;

        _cleanedUp = true;
        // Errors from RemovePage are swallowed.
        try
        {
            shell.Navigation.RemovePage(this);
        }
        catch
        {
        }
    }
}
