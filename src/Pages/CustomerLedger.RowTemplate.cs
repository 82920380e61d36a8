/*
 * Builds, in code, the view for one row of CustomerLedger's ledgerList. A rounded frame holds a
 * six-unit colour bar on the left. To its right sit the particulars, narration and date beside the
 * amount, with Edit and Delete buttons underneath. Every element binds to the row's
 * CustomerLedgerModel as its binding context, so one template serves all rows. Styles and
 * converters come from LookupResource, which searches the page's resources before the
 * application's. root must be set before LoadDataTemplate runs, because both button handlers are
 * taken from it.
 */
#nullable disable
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace solver.mandi.app.ui.Pages {
    public partial class CustomerLedger : ContentPage {
        private sealed partial class LedgerRowTemplate {
            /// <summary>
            /// The owning page: its Resources are searched first, and its OnLedgerEditClicked and
            /// OnLedgerDeleteClicked handle the buttons.
            /// </summary>
            internal CustomerLedger root;

            /// <summary>
            /// DataTemplate calls this for each row it creates, so every call builds a fresh
            /// element tree.
            /// </summary>
            internal object LoadDataTemplate() {
                var rowFrame = new Frame();
                rowFrame.Padding = new Thickness(0);
                rowFrame.Margin = new Thickness(0, 4);
                // SetValue copies the looked-up value once. Unlike SetDynamicResource, it does not
                // follow later changes to the resource, and a missing key gives null.
                rowFrame.SetValue(Microsoft.Maui.Controls.Frame.BorderColorProperty, LookupResource("Gray100"));
                rowFrame.CornerRadius = 8f;
                rowFrame.HasShadow = false;
                rowFrame.IsClippedToBounds = true;

                var rowGrid = new Grid();
                // Grid row 0 holds the text and amount, and row 1 holds the buttons. Column 0 is
                // the fixed strip for the bar, and column 1 takes the rest of the width.
                rowGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
                rowGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
                rowGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(6)));
                rowGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
                rowGrid.ColumnSpacing = 0;

                var ruleBar = new BoxView();
                Grid.SetColumn(ruleBar, 0);
                // Spanning both rows makes the bar run the full height of the card.
                Grid.SetRowSpan(ruleBar, 2);
                // RowBorderColor is a hex string, red for a Dr amount and green otherwise.
                // StringToColorConverter, which the page adds to its own Resources, turns that
                // string into a Color.
                ruleBar.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("RowBorderColor", converter: (IValueConverter)LookupResource("StringToColorConverter")));
                ruleBar.HorizontalOptions = LayoutOptions.Fill;
                ruleBar.VerticalOptions = LayoutOptions.Fill;
                rowGrid.Children.Add(ruleBar);

                var contentGrid = new Grid();
                Grid.SetRow(contentGrid, 0);
                Grid.SetColumn(contentGrid, 1);
                contentGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
                contentGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
                contentGrid.Padding = new Thickness(10, 10, 12, 4);

                var textStack = new VerticalStackLayout();
                Grid.SetColumn(textStack, 0);
                textStack.Spacing = 3;

                var particularsLabel = new Label();
                particularsLabel.SetBinding(Label.TextProperty, new Binding("particulars"));
                particularsLabel.SetValue(VisualElement.StyleProperty, LookupResource("TitleSmall"));
                textStack.Children.Add(particularsLabel);

                var narrationLabel = new Label();
                narrationLabel.SetBinding(Label.TextProperty, new Binding("ShortNarration"));
                narrationLabel.SetValue(VisualElement.StyleProperty, LookupResource("BodySmall"));
                textStack.Children.Add(narrationLabel);

                var dateLabel = new Label();
                dateLabel.SetBinding(Label.TextProperty, new Binding("EntryDate", stringFormat: "{0:dd MMM yyyy}"));
                dateLabel.SetValue(VisualElement.StyleProperty, LookupResource("BodySmall"));
                dateLabel.SetValue(Label.TextColorProperty, LookupResource("OnSurfaceVariant"));
                textStack.Children.Add(dateLabel);

                contentGrid.Children.Add(textStack);

                var amountLabel = new Label();
                Grid.SetColumn(amountLabel, 1);
                // Amt already carries its Dr. or Cr. suffix. The amount is tinted by the same
                // RowBorderColor as the bar, so the text and the strip always match.
                amountLabel.SetBinding(Label.TextProperty, new Binding("Amt"));
                amountLabel.SetValue(VisualElement.StyleProperty, LookupResource("TitleSmall"));
                amountLabel.SetBinding(Label.TextColorProperty,
                    new Binding("RowBorderColor", converter: (IValueConverter)LookupResource("StringToColorConverter")));
                amountLabel.VerticalOptions = LayoutOptions.Center;
                amountLabel.HorizontalOptions = LayoutOptions.End;
                contentGrid.Children.Add(amountLabel);

                rowGrid.Children.Add(contentGrid);

                var buttonStack = new HorizontalStackLayout();
                Grid.SetRow(buttonStack, 1);
                Grid.SetColumn(buttonStack, 1);
                buttonStack.Spacing = 8;
                buttonStack.HorizontalOptions = LayoutOptions.End;
                buttonStack.Padding = new Thickness(0, 0, 8, 8);

                var editButton = new Button();
                editButton.Text = "Edit";
                editButton.SetValue(VisualElement.StyleProperty, LookupResource("SecondaryButton"));
                editButton.Padding = new Thickness(12, 4);
                editButton.FontSize = 12;
                editButton.HeightRequest = 32;
                // A Clicked handler on the page is used instead of a command. The row's data
                // reaches the handler through the button's CommandParameter.
                editButton.Clicked += root.OnLedgerEditClicked;
                // The binding path "." passes the whole CustomerLedgerModel of this row, not one
                // of its fields.
                editButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                buttonStack.Children.Add(editButton);

                var deleteButton = new Button();
                deleteButton.Text = "Delete";
                deleteButton.SetValue(VisualElement.BackgroundColorProperty, LookupResource("Error"));
                deleteButton.TextColor = Colors.White;
                deleteButton.CornerRadius = 8;
                deleteButton.Padding = new Thickness(12, 4);
                deleteButton.FontSize = 12;
                deleteButton.HeightRequest = 32;
                deleteButton.Clicked += root.OnLedgerDeleteClicked;
                deleteButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                buttonStack.Children.Add(deleteButton);

                rowGrid.Children.Add(buttonStack);

                rowFrame.Content = rowGrid;

                return rowFrame;
            }

            /// <summary>
            /// A page resource wins over an application resource with the same key. When neither
            /// has the key, null is returned, and callers pass that null straight into SetValue or
            /// a converter cast.
            /// </summary>
            private object LookupResource(string key) {
                if (root != null && root.Resources != null && root.Resources.TryGetValue(key, out var pageValue))
                    return pageValue;
                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                    return appValue;
                return null;
            }
        }
    }
}
