using solver.mandi.app.ui.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using solver.mandi.app.ui.Services.Mandi;

namespace solver.mandi.app.ui.Pages;

public partial class MandiRatesPage : ContentPage
{
    public ObservableCollection<Models.MandiRate> Rates { get; } = new();
    private List<Models.MandiRate> _allRates = new();

    public MandiRatesPage()
    {
        InitializeComponent();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        if (SessionService.CurrentSession?.User != null)
        {
            try { await MandiRatesCache.Instance.AutoSeedFromLocalAsync(SessionService.CurrentSession.User.Id); }
            catch { }
        }

        await LoadRates();
    }

    private async void OnSearchChanged(object sender, TextChangedEventArgs e)
    {
        var query = e.NewTextValue;
        if (string.IsNullOrWhiteSpace(query))
        {
            Rates.Clear();
            foreach (var r in _allRates) Rates.Add(r);
            return;
        }

        Rates.Clear();
        var results = _allRates.Where(r =>
            (r.Item != null && r.Item.Contains(query, StringComparison.OrdinalIgnoreCase)) ||
            (r.Location != null && r.Location.Contains(query, StringComparison.OrdinalIgnoreCase))).ToList();

        foreach (var r in results) Rates.Add(r);
    }

    private async void OnRefreshClicked(object sender, EventArgs e)
    {
        await LoadRates(true);
        await Shell.Current.DisplayAlert("Updated", "Mandi rates refreshed!", "OK");
    }

    private void OnViewRateClicked(object sender, EventArgs e)
    {
        var btn = (Button)sender;
        var id = (int)btn.CommandParameter;
        var rate = _allRates.FirstOrDefault(r => r.Id == id);
        if (rate == null) return;

        var dateConversion = DateTime.TryParse(rate.RateDate, out var dt) ? dt.ToString("dd MMM yyyy") : rate.RateDate;

        var html = $@"<!DOCTYPE html><html><head><meta charset='utf-8'><meta name='viewport' content='width=device-width, initial-scale=1.0'>
<style>
  body {{ font-family: system-ui, sans-serif; background-color: #f8fafc; color: #1e293b; margin: 0; padding: 16px; }}
  .card {{ background: #fff; border-radius: 12px; padding: 18px; box-shadow: 0 4px 12px rgba(0,0,0,0.05); margin-bottom: 12px; }}
  .title {{ font-size: 20px; font-weight: 800; color: #0f172a; margin: 0 0 4px; }}
  .subtitle {{ font-size: 14px; color: #64748b; margin-bottom: 16px; }}
  .grid {{ display: grid; grid-template-columns: 1fr 1fr; gap: 12px; }}
  .stat {{ background: #f1f5f9; border-radius: 8px; padding: 12px; }}
  .stat-label {{ font-size: 11px; font-weight: bold; text-transform: uppercase; color: #64748b; margin-bottom: 4px; }}
  .stat-value {{ font-size: 16px; font-weight: 700; color: #0f172a; }}
  .rate-val {{ color: #059669; }}
</style></head><body>
<div class='card'>
  <div class='title'>{Encode(rate.Item)} ({Encode(rate.Variety)})</div>
  <div class='subtitle'>📍 {Encode(rate.Location)}</div>
  <div class='grid'>
    <div class='stat'><div class='stat-label'>Min Rate</div><div class='stat-value rate-val'>₹{Encode(rate.MinRate)}</div></div>
    <div class='stat'><div class='stat-label'>Max Rate</div><div class='stat-value rate-val'>₹{Encode(rate.MaxRate)}</div></div>
    <div class='stat'><div class='stat-label'>Modal Rate</div><div class='stat-value rate-val'>₹{Encode(rate.ModalRate)}</div></div>
    <div class='stat'><div class='stat-label'>Price/Nug (5km)</div><div class='stat-value rate-val'>₹{Encode(rate.RateNug)} /- nug</div></div>
    <div class='stat'><div class='stat-label'>Price/Kg (5km)</div><div class='stat-value rate-val'>₹{Encode(rate.RateKg)} /- kg</div></div>
    <div class='stat'><div class='stat-label'>Date</div><div class='stat-value'>📅 {Encode(dateConversion)}</div></div>
  </div>
</div>
</body></html>";

        var safePage = new ContentPage
        {
            Title = $"{rate.Item} Rate Details",
            BackgroundColor = Color.FromArgb("#F8FAFC"),
            Content = new WebView { Source = new HtmlWebViewSource { Html = html } }
        };

        _ = Shell.Current.Navigation.PushAsync(safePage);
    }

    private async Task LoadRates(bool forceRefresh = false)
    {
        var rates = await MandiRatesCache.Instance.GetRatesAsync(forceRefresh);
        _allRates = rates;

        Rates.Clear();
        MainThread.BeginInvokeOnMainThread(() =>
        {
            foreach (var r in rates) Rates.Add(r);
        });
    }

    private static string Encode(object value)
    {
        return WebUtility.HtmlEncode(value?.ToString());
    }

    private object FindResource(string key)
    {
        if (Resources != null && Resources.TryGetValue(key, out var value)) return value;
        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value)) return value;
        return null;
    }

    private DataTemplate CreateRateItemTemplate()
    {
        return new DataTemplate(() =>
        {
            var grid = new Grid
            {
                Padding = new Thickness(10, 8),
                BackgroundColor = Colors.Transparent,
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(new GridLength(110)),
                    new ColumnDefinition(new GridLength(56)),
                    new ColumnDefinition(new GridLength(44))
                }
            };

            var itemStack = new VerticalStackLayout
            {
                Spacing = 1,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(itemStack, 0);

            var itemLabel = new Label
            {
                FontSize = 13,
                FontAttributes = FontAttributes.Bold,
                TextColor = FindResource("OnSurface") as Color,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            itemLabel.SetBinding(Label.TextProperty, nameof(Models.MandiRate.Item));
            itemStack.Children.Add(itemLabel);

            var locationLabel = new Label
            {
                FontSize = 10,
                TextColor = FindResource("OnSurfaceVariant") as Color,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            locationLabel.SetBinding(Label.TextProperty, nameof(Models.MandiRate.LocationDisplay));
            itemStack.Children.Add(locationLabel);

            grid.Children.Add(itemStack);

            var rateStack = new VerticalStackLayout
            {
                Spacing = 1,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(rateStack, 1);

            var nugLabel = new Label
            {
                FontSize = 11,
                FontAttributes = FontAttributes.Bold,
                TextColor = FindResource("Success") as Color,
                HorizontalTextAlignment = TextAlignment.Center
            };
            nugLabel.SetBinding(Label.TextProperty, new Binding(nameof(Models.MandiRate.RateNug), stringFormat: "₹{0}/- nug"));
            rateStack.Children.Add(nugLabel);

            var kgLabel = new Label
            {
                FontSize = 10,
                TextColor = FindResource("OnSurfaceVariant") as Color,
                HorizontalTextAlignment = TextAlignment.Center
            };
            kgLabel.SetBinding(Label.TextProperty, new Binding(nameof(Models.MandiRate.RateKg), stringFormat: "₹{0}/- kg"));
            rateStack.Children.Add(kgLabel);

            grid.Children.Add(rateStack);

            var dateLabel = new Label
            {
                FontSize = 10,
                TextColor = FindResource("OnSurfaceVariant") as Color,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(dateLabel, 2);
            dateLabel.SetBinding(Label.TextProperty, nameof(Models.MandiRate.DateDisplay));
            grid.Children.Add(dateLabel);

            var viewButton = new Button
            {
                Text = "›",
                FontSize = 16,
                BackgroundColor = FindResource("Primary") as Color,
                TextColor = Colors.White,
                CornerRadius = 16,
                HeightRequest = 32,
                WidthRequest = 32,
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(viewButton, 3);
            viewButton.SetBinding(Button.CommandParameterProperty, nameof(Models.MandiRate.Id));
            viewButton.Clicked += OnViewRateClicked;
            grid.Children.Add(viewButton);

            var separator = new BoxView
            {
                HeightRequest = 0.5,
                BackgroundColor = FindResource("Gray200") as Color,
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetColumnSpan(separator, 4);
            grid.Children.Add(separator);

            return grid;
        });
    }
}
