/*
 * Submits a subscription code through the injected API service and shows the result in a colored
 * status panel. Typing enables the button only for codes of at least four trimmed characters and
 * hides any old status. A click disables the button while the request runs. A null result, a
 * rejection or an exception each re-enable it, and success returns to the previous page after 1.5
 * seconds.
 */
using solver.mandi.app.ui.Services;

namespace solver.mandi.app.ui.Pages;

public partial class ActivateSubscriptionPage : ContentPage
{
    private readonly MandiApiService _api;

    public ActivateSubscriptionPage(MandiApiService api)
    {
        InitializeComponent();
        _api = api;
    }

    private void OnCodeTextChanged(object sender, TextChangedEventArgs e)
    {
        var code = CodeEntry.Text?.Trim() ?? string.Empty;
        // Example: "  ab1 " trims to "ab1", which has length 3, so the button stays disabled.
        ActivateButton.IsEnabled = code.Length >= 4;
        StatusFrame.IsVisible = false;
    }

    private async void OnActivateClicked(object sender, EventArgs e)
    {
        var code = CodeEntry.Text?.Trim() ?? string.Empty;
        if (string.IsNullOrEmpty(code)) return;

        ActivateButton.IsEnabled = false;
        ActivateButton.Text = "Activating...";
        StatusFrame.IsVisible = false;

        try
        {
            var result = await _api.ActivateSubscriptionAsync(code);

            // A null result counts as a network failure, separate from a server rejection that
            // comes with a message.
            if (result == null)
            {
                ShowStatus("Network error. Internet connection check karo.", isError: true);
                ActivateButton.IsEnabled = true;
                ActivateButton.Text = "Activate Karo";
                return;
            }

            if (result.Success)
            {
                ShowStatus(result.Message ?? "Subscription activate ho gayi!", isError: false);
                ActivateButton.Text = "Activate Ho Gayi ✓";
                // The button stays disabled here, so the code cannot be resubmitted before
                // navigation.
                await Task.Delay(1500);
                await Shell.Current.GoToAsync("..");
            }
            else
            {
                ShowStatus(result.Message ?? "Activation fail. Code check karo.", isError: true);
                ActivateButton.IsEnabled = true;
                ActivateButton.Text = "Activate Karo";
            }
        }
        catch (Exception ex)
        {
            ShowStatus($"Error: {ex.Message}", isError: true);
            ActivateButton.IsEnabled = true;
            ActivateButton.Text = "Activate Karo";
        }
    }

    private void ShowStatus(string message, bool isError)
    {
        StatusLabel.Text = message;
        // Errors use red tones and success uses green; the frame is shown only after its text and
        // colors are set.
        StatusFrame.BackgroundColor = isError
            ? Color.FromArgb("#FFEBEE")
            : Color.FromArgb("#E8F5E9");
        StatusLabel.TextColor = isError
            ? Color.FromArgb("#C62828")
            : Color.FromArgb("#2E7D32");
        StatusFrame.IsVisible = true;
    }
}
