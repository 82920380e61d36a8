using solver.mandi.app.ui.ViewModels;
using System;
using System.Threading.Tasks;

#if ANDROID
using Microsoft.Maui.Platform;
using solver.mandi.app.ui.Platforms.Android;
#elif IOS
using Foundation;
using UIKit;
using solver.mandi.app.ui.Platforms.iOS;
#elif WINDOWS
using solver.mandi.app.ui.Platforms.Windows;
#endif

namespace solver.mandi.app.ui.Pages
{
    public partial class SalePage : ContentPage
    {
        private bool _autoPrintDone = false;
        private bool _popupVisible = false;
        private bool _moreMenuVisible = false;
        private bool _isPrintMode = false;
        private bool _isShared = false;

        // ===================== LIFECYCLE =====================
        protected override bool OnBackButtonPressed()
        {
            // If menus or overlays are open → close them instead of navigating back
            if (_moreMenuVisible)
            {
                CloseMoreMenu();
                return true; // block default back action
            }
            if (_popupVisible)
            {
                CloseAccountPopup();
                return true; // block default back action
            }

            // Otherwise → allow normal back navigation (e.g. pop this page)
            return base.OnBackButtonPressed();
        }

        // ===================== ACCOUNT LIST TEMPLATE =====================
        private DataTemplate CreateAccountItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var frame = new Frame
                {
                    Padding = new Thickness(12, 10),
                    Margin = new Thickness(0, 1),
                    BorderColor = Colors.Transparent,
                    HasShadow = false,
                    BackgroundColor = Colors.White
                };

                var tap = new TapGestureRecognizer();
                tap.Tapped += OnAccountSelected;
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                frame.GestureRecognizers.Add(tap);

                var grid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition(GridLength.Star),
                        new ColumnDefinition(GridLength.Auto)
                    }
                };

                var infoStack = new VerticalStackLayout { Spacing = 2 };
                Grid.SetColumn(infoStack, 0);

                var nameLabel = new Label { Style = (Style)FindStaticResource("TitleSmall") };
                nameLabel.SetBinding(Label.TextProperty, "AccountName");
                infoStack.Children.Add(nameLabel);

                var areaLabel = new Label { Style = (Style)FindStaticResource("BodySmall") };
                areaLabel.SetBinding(Label.TextProperty, "AreaCity");
                infoStack.Children.Add(areaLabel);

                grid.Children.Add(infoStack);

                var ledgerLabel = new Label
                {
                    Style = (Style)FindStaticResource("BodySmall"),
                    TextColor = (Color)FindStaticResource("Warning"),
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(ledgerLabel, 1);
                ledgerLabel.SetBinding(Label.TextProperty, "LedgerValueFormatted");
                grid.Children.Add(ledgerLabel);

                frame.Content = grid;
                return frame;
            });
        }

        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }

        // ===================== MORE MENU =====================
        private async void AnimateIn()
        {
            OverlayTouchBlocker.InputTransparent = false;
            OverlayTouchBlocker.Opacity = 1;

            BackdropMenu.IsVisible = true;
            BackdropMenu.InputTransparent = false;
            BackdropMenu.Opacity = 0;
            MenuContainer.Scale = 0.6;

            await Task.WhenAll(
                BackdropMenu.FadeTo(1, 150, Easing.CubicOut),
                MenuContainer.ScaleTo(1, 200, Easing.CubicOut)
            );
        }

        private async void AnimateOut(Action onFinished)
        {
            await Task.WhenAll(
                MenuContainer.ScaleTo(0.6, 200, Easing.CubicIn),
                BackdropMenu.FadeTo(0, 150, Easing.CubicIn)
            );

            BackdropMenu.IsVisible = false;
            BackdropMenu.InputTransparent = true;
            BackdropMenu.Opacity = 0;
            MenuContainer.Scale = 0.6;

            onFinished?.Invoke();
        }

        private void CloseMoreMenu()
        {
            if (!_moreMenuVisible)
                return;

            AnimateOut(() =>
            {
                _moreMenuVisible = false;

                OverlayTouchBlocker.InputTransparent = true;
                OverlayTouchBlocker.Opacity = 0;

                AccountSelectionView.InputTransparent = false;
                AccountSelectionView.Opacity = 1;

                ReportView.IsVisible = false;
                ReportView.InputTransparent = true;
                ReportView.Opacity = 0;
            });
        }

        // ===================== ACCOUNT POPUP =====================
        private async void AnimateInPopup()
        {
            OverlayTouchBlocker.InputTransparent = false;
            OverlayTouchBlocker.Opacity = 1;

            BackdropAccount.IsVisible = true;
            BackdropAccount.InputTransparent = false;
            BackdropAccount.Opacity = 0; // backdrop may still fade in if you want
            AccountPopupContainer.Scale = 0.6;

            await Task.WhenAll(
                BackdropAccount.FadeTo(1, 150, Easing.CubicOut),
                AccountPopupContainer.ScaleTo(1, 200, Easing.CubicOut)
            );
        }

        private async void AnimateOutPopup(Action onFinished)
        {
            await Task.WhenAll(
                AccountPopupContainer.ScaleTo(0.6, 200, Easing.CubicIn),
                BackdropAccount.FadeTo(0, 150, Easing.CubicIn)
            );

            BackdropAccount.IsVisible = false;
            BackdropAccount.InputTransparent = true;
            BackdropAccount.Opacity = 0;
            AccountPopupContainer.Scale = 0.6;

            onFinished?.Invoke();
        }

        private void CloseAccountPopup()
        {
            if (!_popupVisible)
                return;

            AnimateOutPopup(() =>
            {
                _popupVisible = false;

                OverlayTouchBlocker.InputTransparent = true;
                OverlayTouchBlocker.Opacity = 0;
            });
        }

        // ===================== MISC =====================
        private void OnPrint_Clicked(object sender, EventArgs e)
        {
            _isPrintMode = true;
        }

        private async void OnDeleteBill_Clicked(object sender, TappedEventArgs e)
        {
            await DisplayAlert(
                "Delete Sales",
                "Are you sure you want to delete the selected sales?",
                "OK", "Cancel"
            );

            CloseMoreMenu();
        }
    }

    // Custom Editor (removes border + default black text)
    public class CustomEditor : Editor
    {
        public CustomEditor() : base()
        {
            HandlerChanged += (s, e) =>
            {
#if ANDROID
                if (Handler?.PlatformView is Android.Widget.EditText et)
                {
                    et.SetBackground(null);
                    et.SetTextColor(Colors.Black.ToPlatform());
                    et.SetPadding(16, 16, 16, 16);
                }
#elif IOS
                if (Handler?.PlatformView is Microsoft.Maui.Platform.MauiTextView tv)
                {
                    tv.Layer.BorderWidth = 0;
                    tv.Layer.BackgroundColor = UIColor.Clear.CGColor;
                    tv.TextColor = UIColor.Black;
                    tv.TextContainerInset = new UIKit.UIEdgeInsets(8, 8, 8, 8);
                }
#endif
            };
        }
    }
}
