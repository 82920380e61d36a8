/*
 * A four-digit PIN keypad that guards entry to the app shell. Digit taps append to the entered
 * text, delete trims it, and four dots mirror its length. A fourth digit triggers comparison with
 * the PIN passed in at construction: a match swaps the main page for the shell, a mismatch shows
 * the error and clears input. Forgot-PIN, once confirmed, empties the listed tables, clears
 * company fields on App and returns to setup.
 */
using Microsoft.Maui.Controls;

namespace solver.mandi.app.ui.Pages
{
    public partial class PinVerificationPage : ContentPage
    {
        private readonly string _savedPin;
        private string _entered = "";

        public PinVerificationPage(string savedPin)
        {
            InitializeComponent();
            _savedPin = savedPin;
        }

        private void OnDigitClicked(object? sender, EventArgs e)
        {
            // Caps input at four digits, so taps during the pending check are ignored.
            if (_entered.Length >= 4) return;
            // The tapped button's Text is the digit appended.
            _entered += ((Button)sender!).Text;
            ErrorLabel.IsVisible = false;
            UpdateDots();
            if (_entered.Length == 4) CheckPin();
        }

        private void OnDeleteClicked(object? sender, EventArgs e)
        {
            if (_entered.Length == 0) return;
            // Drops the last character, e.g. "123" becomes "12".
            _entered = _entered[..^1];
            ErrorLabel.IsVisible = false;
            UpdateDots();
        }

        private void UpdateDots()
        {
            // Dots up to the entered length show at full opacity, the rest at 0.3; length 2 lights
            // Dot1 and Dot2.
            Dot1.Opacity = _entered.Length >= 1 ? 1.0 : 0.3;
            Dot2.Opacity = _entered.Length >= 2 ? 1.0 : 0.3;
            Dot3.Opacity = _entered.Length >= 3 ? 1.0 : 0.3;
            Dot4.Opacity = _entered.Length >= 4 ? 1.0 : 0.3;
        }

        private async void CheckPin()
        {
            // Holds the fourth dot filled for 120 ms before the result is shown.
            await Task.Delay(120);
            if (_entered == _savedPin)
            {
                Application.Current!.MainPage = new AppShell();
            }
            else
            {
                ErrorLabel.IsVisible = true;
                _entered = "";
                UpdateDots();
            }
        }

        private async void OnForgotPinTapped(object? sender, TappedEventArgs e)
        {
            bool confirm = await DisplayAlert(
                "Reset PIN",
                "This will remove all company data and reset the app. Continue?",
                "Yes, Reset", "Cancel");

            if (!confirm) return;

            // Tables are cleared one at a time; an exception stops the sequence, leaving later
            // tables and the App fields unchanged.
            await App.Database.DeleteAllAsync("settings");
            await App.Database.DeleteAllAsync("Account");
            await App.Database.DeleteAllAsync("CrateType");
            await App.Database.DeleteAllAsync("Items");
            await App.Database.DeleteAllAsync("Users");
            await App.Database.DeleteAllAsync("CrateReceipt");
            await App.Database.DeleteAllAsync("Crates");
            await App.Database.DeleteAllAsync("Payment");
            await App.Database.DeleteAllAsync("Receipt");
            await App.Database.DeleteAllAsync("Sale");
            await App.Database.DeleteAllAsync("CustomerLedger");
            App.LicenseNo = "";
            App.isStandAlone = false;
            App.CompanyName = "";

            Application.Current!.MainPage = new NavigationPage(new SetupPage());
        }
    }
}
