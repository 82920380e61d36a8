/*
 * Builds the Customer Ledger page in code. It has a customer search box with a hidden dropdown
 * list, from and to date pickers with a load button, the opening balance, the ledger rows with Dr,
 * Cr and closing totals, and a print button. The controls that other members of the partial class
 * reach are kept in fields. MemberNotNull tells the compiler that each of those fields is set when
 * this method returns.
 */
namespace solver.mandi.app.ui.Pages;
    using System.Diagnostics.CodeAnalysis;
    using Microsoft.Maui;
    using Microsoft.Maui.Controls;
    using Microsoft.Maui.Graphics;
    using solver.mandi.app.ui.Converters;

    public partial class CustomerLedger : ContentPage
    {
        private Entry accountEntry;
        private Frame accountDropdown;
        private CollectionView accountListView;
        private DatePicker fromDatePicker;
        private DatePicker toDatePicker;
        private Label openingBalanceLabel;
        private CollectionView ledgerList;
        private Label drTotalLabel;
        private Label crTotalLabel;
        private Label closingBalanceLabel;

        [MemberNotNull("accountEntry")]
        [MemberNotNull("accountDropdown")]
        [MemberNotNull("accountListView")]
        [MemberNotNull("fromDatePicker")]
        [MemberNotNull("toDatePicker")]
        [MemberNotNull("openingBalanceLabel")]
        [MemberNotNull("ledgerList")]
        [MemberNotNull("drTotalLabel")]
        [MemberNotNull("crTotalLabel")]
        [MemberNotNull("closingBalanceLabel")]
        void InitializeComponent()
        {
            Title = "Customer Ledger";
            this.SetDynamicResource(VisualElement.BackgroundColorProperty, "Surface");
            Resources.Add("StringToColorConverter", new StringToColorConverter());

            var pageLayout = new VerticalStackLayout { Padding = new Thickness(16), Spacing = 16 };

            // Header card
            var headerCard = new Frame();
            headerCard.SetDynamicResource(VisualElement.StyleProperty, "Card");
            var headerStack = new VerticalStackLayout { Spacing = 4 };
            var headerTitle = new Label { Text = "Customer Ledger" };
            headerTitle.SetDynamicResource(VisualElement.StyleProperty, "TitleLarge");
            headerStack.Children.Add(headerTitle);
            var headerSubtitle = new Label { Text = "View customer transactions and balances" };
            headerSubtitle.SetDynamicResource(VisualElement.StyleProperty, "BodySmall");
            headerStack.Children.Add(headerSubtitle);
            headerCard.Content = headerStack;
            pageLayout.Children.Add(headerCard);

            // Customer selection card
            var customerCard = new Frame();
            customerCard.SetDynamicResource(VisualElement.StyleProperty, "Card");
            var customerStack = new VerticalStackLayout { Spacing = 4 };
            var customerLabel = new Label { Text = "Select Customer" };
            customerLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelLarge");
            customerStack.Children.Add(customerLabel);

            accountEntry = new Entry { Placeholder = "Type customer name to search..." };
            accountEntry.SetDynamicResource(VisualElement.StyleProperty, "FormEntry");
            accountEntry.TextChanged += OnAccountTextChanged;
            accountEntry.Focused += OnAccountFocused;
            accountEntry.Unfocused += OnAccountUnfocused;
            customerStack.Children.Add(accountEntry);

            accountDropdown = new Frame
            {
                IsVisible = false,
                Padding = new Thickness(4),
                CornerRadius = 8,
                BackgroundColor = Colors.White,
                HasShadow = false,
                Margin = new Thickness(0, -2, 0, 0)
            };
            accountDropdown.SetDynamicResource(Microsoft.Maui.Controls.Frame.BorderColorProperty, "Gray300");

            accountListView = new CollectionView
            {
                SelectionMode = SelectionMode.None,
                HeightRequest = 200
            };
            accountListView.ItemTemplate = new DataTemplate(() =>
            {
                var itemGrid = new Grid
                {
                    RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto) },
                    ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) }
                };
                var nameLabel = new Label();
                Grid.SetRow(nameLabel, 0);
                nameLabel.SetBinding(Label.TextProperty, "AccountName");
                nameLabel.SetDynamicResource(VisualElement.StyleProperty, "BodyMedium");
                itemGrid.Children.Add(nameLabel);
                var descriptionLabel = new Label();
                Grid.SetRow(descriptionLabel, 1);
                descriptionLabel.SetBinding(Label.TextProperty, "Description");
                descriptionLabel.SetDynamicResource(VisualElement.StyleProperty, "BodySmall");
                itemGrid.Children.Add(descriptionLabel);
                var frame = new Frame { Padding = new Thickness(12, 10), HasShadow = false, Content = itemGrid };
                var tap = new TapGestureRecognizer();
                tap.Tapped += OnAccountSelected;
                frame.GestureRecognizers.Add(tap);
                return frame;
            });
            accountDropdown.Content = accountListView;
            customerStack.Children.Add(accountDropdown);
            customerCard.Content = customerStack;
            pageLayout.Children.Add(customerCard);

            // Date range card
            var dateCard = new Frame();
            dateCard.SetDynamicResource(VisualElement.StyleProperty, "Card");
            var dateStack = new VerticalStackLayout { Spacing = 12 };
            var dateRangeLabel = new Label { Text = "Date Range" };
            dateRangeLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelLarge");
            dateStack.Children.Add(dateRangeLabel);

            var dateGrid = new Grid
            {
                ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star) },
                ColumnSpacing = 12
            };

            var fromStack = new VerticalStackLayout { Spacing = 6 };
            Grid.SetColumn(fromStack, 0);
            var fromLabel = new Label { Text = "From Date" };
            fromLabel.SetDynamicResource(VisualElement.StyleProperty, "BodySmall");
            fromStack.Children.Add(fromLabel);
            fromDatePicker = new DatePicker { Format = "dd-MM-yyyy" };
            fromDatePicker.SetDynamicResource(VisualElement.StyleProperty, "FormPicker");
            fromStack.Children.Add(fromDatePicker);
            dateGrid.Children.Add(fromStack);

            var toStack = new VerticalStackLayout { Spacing = 6 };
            Grid.SetColumn(toStack, 1);
            var toLabel = new Label { Text = "To Date" };
            toLabel.SetDynamicResource(VisualElement.StyleProperty, "BodySmall");
            toStack.Children.Add(toLabel);
            toDatePicker = new DatePicker { Format = "dd-MM-yyyy" };
            toDatePicker.SetDynamicResource(VisualElement.StyleProperty, "FormPicker");
            toStack.Children.Add(toDatePicker);
            dateGrid.Children.Add(toStack);
            dateStack.Children.Add(dateGrid);

            var loadButton = new Button { Text = "Load Transactions" };
            loadButton.SetDynamicResource(VisualElement.StyleProperty, "PrimaryButton");
            loadButton.Clicked += OnLoadClicked;
            dateStack.Children.Add(loadButton);
            dateCard.Content = dateStack;
            pageLayout.Children.Add(dateCard);

            // Opening balance card
            var openingCard = new Frame();
            openingCard.SetDynamicResource(VisualElement.StyleProperty, "Card");
            var openingStack = new VerticalStackLayout { Spacing = 8 };
            var openingCaption = new Label { Text = "Opening Balance" };
            openingCaption.SetDynamicResource(VisualElement.StyleProperty, "BodySmall");
            openingStack.Children.Add(openingCaption);
            openingBalanceLabel = new Label { Text = "₹0.00" };
            openingBalanceLabel.SetDynamicResource(VisualElement.StyleProperty, "HeadlineSmall");
            openingStack.Children.Add(openingBalanceLabel);
            openingCard.Content = openingStack;
            pageLayout.Children.Add(openingCard);

            // Transactions card
            var transactionsCard = new Frame();
            transactionsCard.SetDynamicResource(VisualElement.StyleProperty, "Card");
            var transactionsStack = new VerticalStackLayout { Spacing = 12 };
            var transactionsTitle = new Label { Text = "Transactions" };
            transactionsTitle.SetDynamicResource(VisualElement.StyleProperty, "TitleMedium");
            transactionsStack.Children.Add(transactionsTitle);

            ledgerList = new CollectionView
            {
                SelectionMode = SelectionMode.None,
                HeightRequest = 480
            };
            ledgerList.ItemTemplate = new DataTemplate(new LedgerRowTemplate { root = this }.LoadDataTemplate);
            transactionsStack.Children.Add(ledgerList);

            var separator = new BoxView
            {
                HeightRequest = 1,
                Color = Color.FromArgb("#E0E0E0")
            };
            transactionsStack.Children.Add(separator);

            var totalsGrid = new Grid
            {
                RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto) },
                ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star) },
                RowSpacing = 8
            };

            var drCaption = new Label { Text = "Dr Total" };
            Grid.SetRow(drCaption, 0);
            Grid.SetColumn(drCaption, 0);
            drCaption.SetDynamicResource(VisualElement.StyleProperty, "BodyMedium");
            totalsGrid.Children.Add(drCaption);

            drTotalLabel = new Label { Text = "₹0.00", HorizontalOptions = LayoutOptions.End };
            Grid.SetRow(drTotalLabel, 0);
            Grid.SetColumn(drTotalLabel, 1);
            drTotalLabel.SetDynamicResource(VisualElement.StyleProperty, "TitleMedium");
            totalsGrid.Children.Add(drTotalLabel);

            var crCaption = new Label { Text = "Cr Total" };
            Grid.SetRow(crCaption, 1);
            Grid.SetColumn(crCaption, 0);
            crCaption.SetDynamicResource(VisualElement.StyleProperty, "BodyMedium");
            totalsGrid.Children.Add(crCaption);

            crTotalLabel = new Label { Text = "₹0.00", HorizontalOptions = LayoutOptions.End };
            Grid.SetRow(crTotalLabel, 1);
            Grid.SetColumn(crTotalLabel, 1);
            crTotalLabel.SetDynamicResource(VisualElement.StyleProperty, "TitleMedium");
            totalsGrid.Children.Add(crTotalLabel);

            var closingCaption = new Label { Text = "Closing Balance" };
            Grid.SetRow(closingCaption, 2);
            Grid.SetColumn(closingCaption, 0);
            closingCaption.SetDynamicResource(VisualElement.StyleProperty, "BodyMedium");
            totalsGrid.Children.Add(closingCaption);

            closingBalanceLabel = new Label
            {
                Text = "₹0.00",
                HorizontalOptions = LayoutOptions.End,
                TextColor = Color.FromArgb("#1565C0")
            };
            Grid.SetRow(closingBalanceLabel, 2);
            Grid.SetColumn(closingBalanceLabel, 1);
            closingBalanceLabel.SetDynamicResource(VisualElement.StyleProperty, "TitleLarge");
            totalsGrid.Children.Add(closingBalanceLabel);

            transactionsStack.Children.Add(totalsGrid);
            transactionsCard.Content = transactionsStack;
            pageLayout.Children.Add(transactionsCard);

            var printButton = new Button { Text = "Print Ledger" };
            printButton.SetDynamicResource(VisualElement.StyleProperty, "AccentButton");
            printButton.Clicked += OnPrintClicked;
            pageLayout.Children.Add(printButton);

            Content = new ScrollView { Content = pageLayout };
        }
    }
