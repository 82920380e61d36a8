/*
 * Builds in code the item template for account rows: a white padded frame that shows the account
 * name above the area and city, styled by resource key, and raises OnAccountSelected when tapped.
 */
using solver.mandi.app.ui.ViewModels;

namespace solver.mandi.app.ui.Pages;

public partial class InventoryPage : ContentPage
{
    private DataTemplate CreateAccountItemTemplate()
    {
        // The factory runs for each created row, so each row gets its own tap recognizer and
        // labels.
        return new DataTemplate(() =>
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += OnAccountSelected;
            // "." binds the parameter to the row's whole bound item.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

            var nameLabel = new Label();
            nameLabel.SetBinding(Label.TextProperty, "AccountName");
            nameLabel.Style = FindStyle("TitleSmall");

            var areaLabel = new Label();
            areaLabel.SetBinding(Label.TextProperty, "AreaCity");
            areaLabel.Style = FindStyle("BodySmall");

            var stack = new VerticalStackLayout
            {
                Spacing = 2
            };
            stack.Children.Add(nameLabel);
            stack.Children.Add(areaLabel);

            var frame = new Frame
            {
                Padding = new Thickness(12, 10),
                Margin = new Thickness(0, 1),
                BorderColor = Colors.Transparent,
                HasShadow = false,
                BackgroundColor = Colors.White,
                Content = stack
            };
            frame.GestureRecognizers.Add(tap);

            return frame;
        });
    }

    private Style? FindStyle(string key)
    {
        // Page resources win over application ones with the same key, and a value under the key
        // that is not a Style falls through.
        if (Resources.TryGetValue(key, out var local) && local is Style localStyle)
            return localStyle;

        if (Application.Current?.Resources.TryGetValue(key, out var shared) == true && shared is Style sharedStyle)
            return sharedStyle;

        // Returning null leaves the label with its default style.
        return null;
    }
}
