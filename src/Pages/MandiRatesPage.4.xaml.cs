using solver.mandi.app.ui.Models;
using UIMessagingCenter = Microsoft.Maui.Controls.MessagingCenter;

namespace solver.mandi.app.ui.Pages;

/// <summary>
/// Rate Explorer page — browse mandi rates and contact sellers.
/// </summary>
public partial class MandiRatesPage : ContentPage
{
    public MandiRatesPage()
    {
        InitializeComponent();

        SortPicker.SelectedIndex = 0;
        DateRangePicker.SelectedIndex = 0;

        RatesList.ItemTemplate = new DataTemplate(() =>
        {
            // Card container
            var cardFrame = new Frame
            {
                Margin = new Thickness(10, 5),
                CornerRadius = 18,
                BackgroundColor = Color.FromArgb("#F0FAF2"),
                Padding = 0,
                HasShadow = true
            };

            // Root grid: columns [6pt strip | content] — strip sits INSIDE the card
            var rootGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition(new GridLength(6)),
                    new ColumnDefinition(GridLength.Star)
                }
            };

            // Green accent strip
            var strip = new BoxView
            {
                BackgroundColor = Color.FromArgb("#2E7D32"),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
            Grid.SetColumn(strip, 0);
            rootGrid.Children.Add(strip);

            // Content column
            var contentStack = new VerticalStackLayout
            {
                Padding = new Thickness(14, 12),
                Spacing = 9
            };
            Grid.SetColumn(contentStack, 1);

            // Card header: crop name + location pill
            var headerGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto)
                }
            };

            var cropNameLabel = new Label
            {
                FontSize = 17,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromArgb("#1B5E20"),
                LineBreakMode = LineBreakMode.TailTruncation
            };
            cropNameLabel.SetBinding(Label.TextProperty, new Binding("Item"));
            Grid.SetColumn(cropNameLabel, 0);
            headerGrid.Children.Add(cropNameLabel);

            var locationPill = new HorizontalStackLayout
            {
                Spacing = 3,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(locationPill, 1);

            var locationIcon = new Label { Text = "📍", FontSize = 11 };
            var cityLabel = new Label
            {
                FontSize = 11,
                TextColor = Color.FromArgb("#555555"),
                LineBreakMode = LineBreakMode.TailTruncation,
                MaximumWidthRequest = 100
            };
            cityLabel.SetBinding(Label.TextProperty, new Binding("City"));
            locationPill.Children.Add(locationIcon);
            locationPill.Children.Add(cityLabel);
            headerGrid.Children.Add(locationPill);
            contentStack.Children.Add(headerGrid);

            // Rates row: price pill + per-kg rate + date
            var ratesRow = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto)
                },
                ColumnSpacing = 10
            };

            var priceLabel = new Label
            {
                TextColor = Colors.White,
                FontSize = 15,
                FontAttributes = FontAttributes.Bold
            };
            priceLabel.SetBinding(Label.TextProperty, new Binding("RateNug", BindingMode.Default, stringFormat: "₹{0}/nug"));

            var priceFrame = new Frame
            {
                BackgroundColor = Color.FromArgb("#1B5E20"),
                CornerRadius = 10,
                Padding = new Thickness(12, 5),
                HasShadow = false,
                Content = priceLabel
            };
            Grid.SetColumn(priceFrame, 0);
            ratesRow.Children.Add(priceFrame);

            var rateKgStack = new VerticalStackLayout
            {
                Spacing = 1,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(rateKgStack, 1);

            var rateKgLabel = new Label
            {
                FontSize = 13,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromArgb("#388E3C")
            };
            rateKgLabel.SetBinding(Label.TextProperty, new Binding("RateKg", BindingMode.Default, stringFormat: "₹{0}/kg"));
            rateKgStack.Children.Add(rateKgLabel);

            var stateLabel = new Label
            {
                FontSize = 10,
                TextColor = Color.FromArgb("#888888")
            };
            stateLabel.SetBinding(Label.TextProperty, new Binding("State"));
            rateKgStack.Children.Add(stateLabel);
            ratesRow.Children.Add(rateKgStack);

            var dateLabel = new Label
            {
                FontSize = 10,
                TextColor = Color.FromArgb("#AAAAAA"),
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.End
            };
            dateLabel.SetBinding(Label.TextProperty, new Binding("DateDisplay"));
            Grid.SetColumn(dateLabel, 2);
            ratesRow.Children.Add(dateLabel);

            contentStack.Children.Add(ratesRow);

            // Divider
            var hairline = new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = Color.FromArgb("#D0EAD0")
            };
            contentStack.Children.Add(hairline);

            // Inline Message Hub for recency chat
            var liveMessageRow = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto)
                },
                ColumnSpacing = 10
            };

            var liveChatPreviewLabel = new Label
            {
                FontSize = 12,
                TextColor = Color.FromArgb("#555555"),
                LineBreakMode = LineBreakMode.WordWrap,
                VerticalOptions = LayoutOptions.Center
            };
            liveChatPreviewLabel.SetBinding(Label.TextProperty, new Binding("ChatMessage"));
            Grid.SetColumn(liveChatPreviewLabel, 0);
            liveMessageRow.Children.Add(liveChatPreviewLabel);

            var contactButton = new Button
            {
                Text = "Contact ›",
                FontSize = 11,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.FromArgb("#2E7D32"),
                TextColor = Colors.White,
                CornerRadius = 12,
                HeightRequest = 34,
                Padding = new Thickness(12, 0),
                VerticalOptions = LayoutOptions.Center
            };
            contactButton.SetBinding(Button.CommandParameterProperty, new Binding("Id"));
            contactButton.Clicked += OnViewRateClicked;
            Grid.SetColumn(contactButton, 1);
            liveMessageRow.Children.Add(contactButton);

            contentStack.Children.Add(liveMessageRow);
            rootGrid.Children.Add(contentStack);

            cardFrame.Content = rootGrid;
            return cardFrame;
        });

        BindingContext = ViewModel;
    }
}
