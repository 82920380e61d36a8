/*
 * Drives the mandi rates screen: it switches between chat and list layouts, shows or hides a
 * filter panel, and handles the actions on each rate. Filter inputs are copied into the view
 * model, and then its ApplyFilterCommand runs. A city can also arrive as an "ApplyCityFilter"
 * message from FcmService. Both the view button and a tap on a report open the same detail popup
 * through ShowRateDetailAsync. Swiping either opens the subscription route or shares the rate as
 * text.
 */
using solver.mandi.app.ui.Models;
using solver.mandi.app.ui.ViewModels;
using solver.mandi.app.ui.Services;
using Microsoft.Extensions.DependencyInjection;
using CommunityToolkit.Maui.Views;

namespace solver.mandi.app.ui.Pages;

public partial class MandiRatesPage : ContentPage
{
    private readonly MandiRatesViewModel _vm;
    private bool _filtersVisible = false;
    private bool _cleanedUp = false;

    public MandiRatesPage(MandiRatesViewModel viewModel)
    {
        InitializeComponent();
        _vm = viewModel;
        BindingContext = _vm;
        // The template is built in code and assigned after InitializeComponent, because RatesList
        // exists only from that point.
        RatesList.ItemTemplate = CreateRateItemTemplate();

        // FCM se aane wali popular city ko filter se apply karo
        MessagingCenter.Subscribe<FcmService, string>(this, "ApplyCityFilter", (_, city) =>
        {
            _vm.ApplyCityFilter(city);
        });
    }

    private async void OnBackClicked(object? sender, EventArgs e)
    {
        _cleanedUp = true;
        await Shell.Current.GoToAsync("..");
    }

    private void OnChatViewClicked(object? sender, EventArgs e)
    {
        ChatViewContainer.IsVisible = true;
        ListViewContainer.IsVisible = false;

        ChatToggleBtn.BackgroundColor = Colors.White;
        // The active toggle gets a white background with the app's "Primary" colour as text. The
        // cast throws if that resource is missing or is not a Color.
        ChatToggleBtn.TextColor = (Color)Application.Current!.Resources["Primary"];
        ListToggleBtn.BackgroundColor = Colors.Transparent;
        ListToggleBtn.TextColor = Colors.White;
    }

    private void OnListViewClicked(object? sender, EventArgs e)
    {
        ChatViewContainer.IsVisible = false;
        ListViewContainer.IsVisible = true;

        ListToggleBtn.BackgroundColor = Colors.White;
        ListToggleBtn.TextColor = (Color)Application.Current!.Resources["Primary"];
        ChatToggleBtn.BackgroundColor = Colors.Transparent;
        ChatToggleBtn.TextColor = Colors.White;
    }

    private void OnToggleFiltersClicked(object? sender, EventArgs e)
    {
        // The flag starts false, so the first click shows the panel and the next one hides it.
        _filtersVisible = !_filtersVisible;
        FiltersPanel.IsVisible = _filtersVisible;
    }

    private void OnUseDateFilterChanged(object? sender, CheckedChangedEventArgs e)
    {
        // The checkbox value sets both the view model's date flag and whether the date pickers are
        // shown.
        _vm.UseDateFilter = e.Value;
        DatePickersGrid.IsVisible = e.Value;
    }

    private void OnApplyFiltersClicked(object? sender, EventArgs e)
    {
        // Null entry text becomes an empty string, so the view model never receives null filters.
        _vm.FilterCity = CityEntry.Text ?? string.Empty;
        _vm.FilterState = StateEntry.Text ?? string.Empty;
        _vm.FilterItem = ItemFilterEntry.Text ?? string.Empty;
        _vm.ApplyFilterCommand.Execute(null);
    }

    private async void OnViewRateClicked(object? sender, EventArgs e)
    {
        if (sender is not Button b) return;
        // A missing or non-numeric CommandParameter ends the handler without opening a popup.
        if (!int.TryParse(b.CommandParameter?.ToString(), out var id)) return;

        await ShowRateDetailAsync(id);
    }

    private async Task ShowRateDetailAsync(int rateId)
    {
        // The popup receives the view model and the subscription state as it stands at the moment
        // it opens.
        var popup = new RateDetailPopup(
            MauiProgram.Services.GetRequiredService<MandiApiService>(),
            rateId,
            _vm.IsSubscribed,
            _vm);
        await this.ShowPopupAsync(popup);
    }

    private async void OnReportTapped(object? sender, EventArgs e)
    {
        if ((sender as BindableObject)?.BindingContext is not MandiRate rate) return;

        await ShowRateDetailAsync(rate.Id);
    }

    private async void OnSubscribeSwipe(object? sender, EventArgs e)
    {
        _cleanedUp = true;
        await Shell.Current.GoToAsync("ActivateSubscription");
    }

    private async void OnShareSwipe(object? sender, EventArgs e)
    {
        if ((sender as BindableObject)?.BindingContext is not MandiRate rate) return;

        // Blank parts are dropped, so an empty ItemSubText leaves a share text of three lines.
        var lines = new[] { $"{rate.ItemName}: {rate.PricePerQuintalDisplay}", rate.ItemSubText, rate.LocationDisplay, rate.RecordedDateDisplay };
        await Share.RequestAsync(new ShareTextRequest
        {
            Title = $"{rate.ItemName} rate",
            Text = string.Join("\n", lines.Where(l => !string.IsNullOrWhiteSpace(l)))
        });
    }
}
