using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using solver.mandi.app.ui.ViewModels;

namespace solver.mandi.app.ui.Pages;

public partial class MandiRatesPage : ContentPage
{
    bool _hasChatTab;
    bool _chatIsVisible;
    bool _listIsVisible;
    bool _filtersVisible = false;

    public MandiRatesPage(MandiRatesViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;

        // Handle the reporter-specific elements
        if (viewModel.IsReporterMode)
        {
            ChatToggleBtn.IsVisible = false;
            ListToggleBtn.IsVisible = false;
            Title = "My Mandi Reports";

            // Hide the filter toggle for reporters - they always filter by their reports
            if (this.FindByName<Button>("FilterToggleBtn") is Button filterBtn)
            {
                filterBtn.IsVisible = false;
            }
        }
        else
        {
            UpdateToggleButtonVisibility();
        }
    }

    void OnBackClicked(object s, EventArgs e)
    {
        var vm = BindingContext as MandiRatesViewModel;
        if (vm?.IsReporterMode == true)
        {
            vm.ExitReporterCommand.Execute(null);
        }
        else
        {
            vm?.NavigateCommand.Execute(null);
        }
    }

    void OnToggleFiltersClicked(object s, EventArgs e)
    {
        // Hide tab toggles
        ChatToggleBtn.IsVisible = false;
        ListToggleBtn.IsVisible = false;

        var screenWidth = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;
        double panelWidth = screenWidth * 0.85; // Panel should be 85% of screen width
        
        if (_filtersVisible)
        {
            FiltersPanel.TranslateTo(-panelWidth, 0, 250, Easing.CubicIn);
            Task.Delay(270).ContinueWith(_ => MainThread.BeginInvokeOnMainThread(() =>
            {
                FiltersPanel.IsVisible = false;
                // Show tab toggle only if we have an active tab
                if (_hasChatTab)
                {
                    ChatToggleBtn.IsVisible = true;
                }
                else
                {
                    ListToggleBtn.IsVisible = true;
                }
            }));
        }
        else
        {
            FiltersPanel.IsVisible = true;
            FiltersPanel.TranslateTo(0, 0, 250, Easing.CubicOut);
        }

        _filtersVisible = !_filtersVisible;
    }

    async void OnChatViewClicked(object s, EventArgs e) => await ShowChatView();
    async void OnListViewClicked(object s, EventArgs e) => await ShowListView();

    async Task ShowChatView()
    {
        if (_chatIsVisible) return;

        _chatIsVisible = true;
        _listIsVisible = false;

        ChatViewContainer.IsVisible = true;

        // Ensure mutual exclusivity
        ListViewContainer.IsVisible = false;
        ChatToggleBtn.BackgroundColor = Colors.White;
        ChatToggleBtn.TextColor = Color.FromArgb("#2e7d32");
        ListToggleBtn.BackgroundColor = Colors.Transparent;
        ListToggleBtn.TextColor = Colors.White;
    }

    async Task ShowListView()
    {
        if (_listIsVisible) return;

        _listIsVisible = true;
        _chatIsVisible = false;

        ListViewContainer.IsVisible = true;

        // Ensure mutual exclusivity
        ChatViewContainer.IsVisible = false;
        ListToggleBtn.BackgroundColor = Colors.White;
        ListToggleBtn.TextColor = Color.FromArgb("#2e7d32");
        ChatToggleBtn.BackgroundColor = Colors.Transparent;
        ChatToggleBtn.TextColor = Colors.White;
    }

    async void OnUseDateFilterChanged(object s, CheckedChangedEventArgs e)
    {
        DatePickersGrid.IsVisible = e.Value;
        
        if (BindingContext is MandiRatesViewModel vm)
        {
            vm.UseDateFilter = e.Value;
            
            // Only clear filter view when disabling date filter
            // Leave main screen filtering intact
            if (!e.Value)
            {
                await vm.ClearDateRangeFilterViewAsync();
            }
        }
    }

    async void OnApplyFiltersClicked(object s, EventArgs e)
    {
        if (BindingContext is MandiRatesViewModel vm)
        {
            await vm.ApplyFiltersAsync();
            
            // Hide the filter panel after applying filters
            var screenWidth = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;
            double panelWidth = screenWidth * 0.85; // Panel should be 85% of screen width
            FiltersPanel.TranslateTo(-panelWidth, 0, 250, Easing.CubicIn);
            Task.Delay(270).ContinueWith(_ => MainThread.BeginInvokeOnMainThread(() =>
            {
                FiltersPanel.IsVisible = false;
                _filtersVisible = false;
                
                // Show only the appropriate tab toggle
                if (_hasChatTab)
                {
                    ChatToggleBtn.IsVisible = true;
                }
                else
                {
                    ListToggleBtn.IsVisible = true;
                }
            }));
        }
    }

    void UpdateToggleButtonVisibility()
    {
        // Only show the toggle for the tab that has data
        if (BindingContext is MandiRatesViewModel vm)
        {
            _hasChatTab = vm.HasCityData || vm.HasStateData;
            
            if (_hasChatTab)
            {
                ChatToggleBtn.IsVisible = true;
                ListToggleBtn.IsVisible = false;
            }
            else
            {
                ChatToggleBtn.IsVisible = false;
                ListToggleBtn.IsVisible = true;
            }
        }
    }
}
