/*
 * Supplies the rate list's row template and the resource lookup it uses for colors. Each row is a
 * one-row grid of four columns: item name over location, nug rate over kg rate, a date, and a
 * round button that hands the rate's Id to OnViewRateClicked, with a thin separator along the
 * bottom. A color key found in no resource dictionary yields null through the as cast.
 */
using solver.mandi.app.ui.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;

namespace solver.mandi.app.ui.Pages;

public partial class MandiRatesPage : ContentPage
{
    /// <summary>
    /// Page resources win over application ones for the same key. A key found in neither returns
    /// null, which is why callers convert with as and never get a cast exception.
    /// </summary>
    private object FindResource(string key)
    {
        if (Resources != null && Resources.TryGetValue(key, out var value)) return value;
        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value)) return value;
        return null;
    }

    /// <summary>
    /// The factory runs once per realized row, so every row has its own labels, button and Clicked
    /// subscription.
    /// </summary>
    private DataTemplate CreateRateItemTemplate()
    {
        return new DataTemplate(() =>
        {
            // The star column gets what the fixed 110, 56 and 44 widths leave: a row 360 wide
            // loses 20 to padding, leaving 340, and 130 of that goes to the item column.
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

            // Tail truncation keeps long item names on one line, ending in an ellipsis inside the
            // star column.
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
            // A RateNug of 120 shows as "₹120/- nug"; the kg label below applies the same format
            // to RateKg.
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

            // A corner radius of half the 32-unit size makes the button a circle.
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
            // Binding the Id, not the whole rate, means the Clicked handler finds only the rate's
            // Id in the button's CommandParameter.
            viewButton.SetBinding(Button.CommandParameterProperty, nameof(Models.MandiRate.Id));
            viewButton.Clicked += OnViewRateClicked;
            grid.Children.Add(viewButton);

            // The separator shares the single grid row with the other children; End alignment and
            // its 0.5 height pin it to the bottom edge, and the four-column span runs it across
            // the whole row.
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
