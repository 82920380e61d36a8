/*
 * Builds the row template for a list of items with commissions, where each row is a white card
 * with the item name on the left and its commission on the right. Tapping a card raises
 * OnItemSelected. Styles and colors come from FindResource, which looks in the page's resources
 * before the application's.
 */
using solver.mandi.app.ui.Services;
using solver.mandi.app;
namespace solver.mandi.app.ui.Pages
{
    public partial class SalePage : ContentPage
    {
        private DataTemplate CreateItemCommissionTemplate()
        {
            // The factory runs once per rendered row, so each card gets its own tap recognizer and
            // labels.
            return new DataTemplate(() =>
            {
                var card = new Frame
                {
                    Padding = new Thickness(12, 10),
                    Margin = new Thickness(0, 1),
                    BorderColor = Colors.Transparent,
                    HasShadow = false,
                    BackgroundColor = Colors.White
                };

                var tap = new TapGestureRecognizer();
                tap.Tapped += OnItemSelected;
                // The "." binding passes the whole row item, not one of its properties, to the tap
                // handler.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                card.GestureRecognizers.Add(tap);

                var grid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition(GridLength.Star),
                        new ColumnDefinition(GridLength.Auto)
                    }
                };

                var nameLabel = new Label
                {
                    Style = FindResource("TitleSmall") as Style,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(nameLabel, 0);
                nameLabel.SetBinding(Label.TextProperty, new Binding("ItemName"));
                grid.Children.Add(nameLabel);

                var commissionLabel = new Label
                {
                    Style = FindResource("BodySmall") as Style,
                    VerticalOptions = LayoutOptions.Center
                };
                // The type check keeps the label's default color when the key is missing or isn't
                // a Color.
                if (FindResource("Secondary") is Color secondary)
                {
                    commissionLabel.TextColor = secondary;
                }
                Grid.SetColumn(commissionLabel, 1);
                // The format adds a percent sign to the bound value, so a commission of 5 shows as
                // "5%".
                commissionLabel.SetBinding(Label.TextProperty, new Binding("Commission", stringFormat: "{0}%"));
                grid.Children.Add(commissionLabel);

                card.Content = grid;
                return card;
            });
        }

        private object? FindResource(string key)
        {
            if (Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            // Application resources are checked only when the page has no entry for the key. If
            // neither has it, the result is null, and the callers' "as Style" leaves the label
            // unstyled.
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }

            return null;
        }
    }
}
