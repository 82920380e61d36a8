/*
 * Shows one rate, fetched by its id, in a popup and lets the user send an enquiry about it. The
 * constructor starts the load without waiting for it. The load either fills the labels and reveals
 * the content and enquiry panel, or closes the popup and shows an alert on the main page.
 * Submitting sends the trimmed editor text and the app's user role for the same rate id.
 */
using CommunityToolkit.Maui.Views;
using solver.mandi.app.ui.Services;
using solver.mandi.app.ui.ViewModels;

namespace solver.mandi.app.ui.Pages;

public partial class RateDetailPopup : Popup
{
    private readonly MandiApiService _api;
    private readonly int _rateId;
    private readonly MandiRatesViewModel? _viewModel;

    public RateDetailPopup(MandiApiService api, int rateId, bool isSubscribed = false, MandiRatesViewModel? viewModel = null)
    {
        InitializeComponent();
        _api = api;
        _rateId = rateId;
        _viewModel = viewModel;
        // The constructor does not wait for this task, and LoadDetailAsync catches its own
        // exceptions.
        _ = LoadDetailAsync();
    }

    private async Task LoadDetailAsync()
    {
        try
        {
            var response = await _api.GetRateDetailAsync(_rateId);
            // A null response and a null Data are separate cases: only the second can use the
            // server's message, with a default text if that is null.
            if (response == null)
            {
                await ShowErrorAsync("Server se response nahi aaya. Internet check karo.");
                return;
            }
            var detail = response.Data;
            if (detail == null)
            {
                await ShowErrorAsync(response.Message ?? "Rate not found.");
                return;
            }

            ItemLabel.Text        = detail.Item;
            RateBadgeLabel.Text   = detail.RateDisplay;
            LocationLabel.Text    = $"📍 {detail.City}, {detail.State}";
            DateLabel.Text        = $"📅 {detail.Date}";

            // The panels change only after every label is set, so partly filled content is never
            // shown.
            EnquiryPanel.IsVisible    = true;
            LoadingIndicator.IsVisible = false;
            DetailContent.IsVisible    = true;
        }
        catch (Exception ex)
        {
            await ShowErrorAsync($"Error: {ex.Message}");
        }
    }

    private async Task ShowErrorAsync(string message)
    {
        LoadingIndicator.IsVisible = false;
        // The popup closes before the alert, so the alert appears on the main page instead.
        Close();
        if (Application.Current?.MainPage != null)
            await Application.Current.MainPage.DisplayAlert("Error", message, "OK");
    }

    private void OnCloseClicked(object sender, EventArgs e) => Close();

    private async void OnSubmitEnquiryClicked(object sender, EventArgs e)
    {
        // Text that is only whitespace trims to empty and is rejected here.
        var msg = EnquiryEditor.Text?.Trim() ?? string.Empty;
        if (string.IsNullOrEmpty(msg))
        {
            if (Application.Current?.MainPage != null)
                await Application.Current.MainPage.DisplayAlert("", "Pehle apni enquiry likho.", "OK");
            return;
        }

        // Disabling blocks repeat submits while the request is pending. The else branch restores
        // the button if sending fails.
        SubmitEnquiryButton.IsEnabled = false;
        SubmitEnquiryButton.Text = "Bhej raha hai...";

        var role = App.UserRole ?? string.Empty;
        var success = await _api.ContactSellerAsync(_rateId, role, msg);

        if (success)
        {
            EnquiryEditor.IsVisible       = false;
            SubmitEnquiryButton.IsVisible = false;
            EnquirySentLabel.IsVisible    = true;
        }
        else
        {
            SubmitEnquiryButton.IsEnabled = true;
            SubmitEnquiryButton.Text = "📩 Enquiry Bhejo";
            if (Application.Current?.MainPage != null)
                await Application.Current.MainPage.DisplayAlert("Error", "Enquiry nahi gayi. Internet check karo.", "OK");
        }
    }
}
