using solver.mandi.app.ui.ViewModels;

namespace solver.mandi.app.ui.Pages;

public partial class SalePage : ContentPage
{
    public SalePage()
    {
        InitializeComponent();
    }
    internal ScrollView pageScrollView { get; private set; }
    internal Entry accountEntry { get; private set; }
    internal Frame accountDropdown { get; private set; }
    internal CollectionView accountListView { get; private set; }
    internal Entry itemEntry { get; private set; }
    internal Frame itemDropdown { get; private set; }
    internal CollectionView itemListView { get; private set; }
    internal Entry nugEntry { get; private set; }
    internal Entry kgEntry { get; private set; }
    internal Entry rateEntry { get; private set; }
    internal Picker perPicker { get; private set; }
    internal DatePicker datePicker { get; private set; }
    internal Label amountLabel { get; private set; }
    internal Label expLabel { get; private set; }
    internal Label netLabel { get; private set; }
    internal Frame detailedExpensesFrame { get; private set; }
    internal Label commissionlabel { get; private set; }
    internal Label marketfeeslabel { get; private set; }
    internal Label rdflabel { get; private set; }
    internal Label bardanalabel { get; private set; }
    internal Label lagalabel { get; private set; }
    internal HorizontalStackLayout modifyActionsRow { get; private set; }

    private static object FindResource(string key) => Application.Current!.Resources[key];

    private void InitializeComponent()
    {
        Title = "Sale Entry";
        BackgroundColor = Color.FromArgb("#EFF6FF");

        // Customer and item search
        var customerLabel = new Label { Text = "Customer", Style = (Style)FindResource("LabelLarge") };

        accountEntry = new Entry
        {
            Placeholder = "Type customer name to search...",
            Style = (Style)FindResource("FormEntry")
        };
        accountEntry.TextChanged += OnAccountTextChanged;
        accountEntry.Focused += OnAccountFocused;
        accountEntry.Unfocused += OnAccountUnfocused;

        accountListView = new CollectionView
        {
            SelectionMode = SelectionMode.None,
            HeightRequest = 200,
            ItemTemplate = new DataTemplate(LoadAccountItemTemplate)
        };

        accountDropdown = new Frame
        {
            IsVisible = false,
            Padding = new Thickness(4),
            CornerRadius = 8,
            BorderColor = (Color)FindResource("Gray300"),
            BackgroundColor = Colors.White,
            HasShadow = false,
            Margin = new Thickness(0, -2, 0, 0),
            Content = accountListView
        };

        var customerSection = new VerticalStackLayout { Spacing = 4 };
        customerSection.Children.Add(customerLabel);
        customerSection.Children.Add(accountEntry);
        customerSection.Children.Add(accountDropdown);

        var itemLabel = new Label { Text = "Item", Style = (Style)FindResource("LabelLarge") };

        itemEntry = new Entry
        {
            Placeholder = "Type item name to search...",
            Style = (Style)FindResource("FormEntry")
        };
        itemEntry.TextChanged += OnItemTextChanged;
        itemEntry.Focused += OnItemFocused;
        itemEntry.Unfocused += OnItemUnfocused;

        itemListView = new CollectionView
        {
            SelectionMode = SelectionMode.None,
            HeightRequest = 200,
            ItemTemplate = new DataTemplate(LoadItemTemplate)
        };

        itemDropdown = new Frame
        {
            IsVisible = false,
            Padding = new Thickness(4),
            CornerRadius = 8,
            BorderColor = (Color)FindResource("Gray300"),
            BackgroundColor = Colors.White,
            HasShadow = false,
            Margin = new Thickness(0, -2, 0, 0),
            Content = itemListView
        };

        var itemSection = new VerticalStackLayout { Spacing = 4 };
        itemSection.Children.Add(itemLabel);
        itemSection.Children.Add(itemEntry);
        itemSection.Children.Add(itemDropdown);

        var searchStack = new VerticalStackLayout { Spacing = 14 };
        searchStack.Children.Add(customerSection);
        searchStack.Children.Add(itemSection);

        var searchCard = new Frame { Style = (Style)FindResource("Card"), Content = searchStack };

        // Quantity, rate, unit and date
        var inputGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)
            },
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto)
            },
            ColumnSpacing = 10,
            RowSpacing = 6
        };

        inputGrid.Add(new Label { Text = "Nug", Style = (Style)FindResource("LabelLarge") }, 0, 0);
        inputGrid.Add(new Label { Text = "Kg", Style = (Style)FindResource("LabelLarge") }, 1, 0);
        inputGrid.Add(new Label { Text = "Rate", Style = (Style)FindResource("LabelLarge") }, 2, 0);

        nugEntry = new Entry { Placeholder = "0", Keyboard = Keyboard.Numeric, Style = (Style)FindResource("FormEntry") };
        nugEntry.TextChanged += OnInputChanged;
        inputGrid.Add(nugEntry, 0, 1);

        kgEntry = new Entry { Placeholder = "0", Keyboard = Keyboard.Numeric, Style = (Style)FindResource("FormEntry") };
        kgEntry.TextChanged += OnInputChanged;
        inputGrid.Add(kgEntry, 1, 1);

        rateEntry = new Entry { Placeholder = "0", Keyboard = Keyboard.Numeric, Style = (Style)FindResource("FormEntry") };
        rateEntry.TextChanged += OnInputChanged;
        inputGrid.Add(rateEntry, 2, 1);

        var perLabel = new Label
        {
            Text = "Per",
            Style = (Style)FindResource("LabelLarge"),
            Margin = new Thickness(0, 8, 0, 0)
        };
        Grid.SetColumnSpan(perLabel, 2);
        inputGrid.Add(perLabel, 0, 2);

        inputGrid.Add(new Label
        {
            Text = "Date",
            Style = (Style)FindResource("LabelLarge"),
            Margin = new Thickness(0, 8, 0, 0)
        }, 2, 2);

        perPicker = new Picker
        {
            Style = (Style)FindResource("FormPicker"),
            ItemsSource = new string[] { "Nug", "Kg", "5 Kg", "10 Kg", "20 Kg", "40 Kg", "Qntl" }
        };
        perPicker.SelectedIndexChanged += OnPerChanged;
        Grid.SetColumnSpan(perPicker, 2);
        inputGrid.Add(perPicker, 0, 3);

        datePicker = new DatePicker
        {
            Format = "dd-MM-yyyy",
            Style = (Style)FindResource("FormPicker")
        };
        inputGrid.Add(datePicker, 2, 3);

        var inputCard = new Frame { Style = (Style)FindResource("Card"), Content = inputGrid };

        // Sale summary
        var summaryGrid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto)
            },
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            },
            RowSpacing = 10
        };

        summaryGrid.Add(new Label { Text = "Basic Amount", Style = (Style)FindResource("BodyMedium") }, 0, 0);
        amountLabel = new Label
        {
            Text = "₹0.00",
            Style = (Style)FindResource("TitleMedium"),
            HorizontalOptions = LayoutOptions.End
        };
        summaryGrid.Add(amountLabel, 1, 0);

        summaryGrid.Add(new Label { Text = "Expenses", Style = (Style)FindResource("BodyMedium") }, 0, 1);
        expLabel = new Label
        {
            Text = "₹0.00",
            Style = (Style)FindResource("TitleMedium"),
            HorizontalOptions = LayoutOptions.End
        };
        summaryGrid.Add(expLabel, 1, 1);

        summaryGrid.Add(new Label { Text = "Net Total", Style = (Style)FindResource("BodyMedium") }, 0, 2);
        netLabel = new Label
        {
            Text = "₹0.00",
            Style = (Style)FindResource("TitleLarge"),
            HorizontalOptions = LayoutOptions.End,
            TextColor = (Color)FindResource("Primary")
        };
        summaryGrid.Add(netLabel, 1, 2);

        var summaryStack = new VerticalStackLayout { Spacing = 10 };
        summaryStack.Children.Add(new Label { Text = "Sale Summary", Style = (Style)FindResource("TitleMedium") });
        summaryStack.Children.Add(summaryGrid);

        var summaryCard = new Frame { Style = (Style)FindResource("Card"), Content = summaryStack };

        // Expense details
        commissionlabel = new Label { Text = "", Style = (Style)FindResource("BodySmall") };
        marketfeeslabel = new Label { Text = "", Style = (Style)FindResource("BodySmall") };
        rdflabel = new Label { Text = "", Style = (Style)FindResource("BodySmall") };
        bardanalabel = new Label { Text = "", Style = (Style)FindResource("BodySmall") };
        lagalabel = new Label { Text = "", Style = (Style)FindResource("BodySmall") };

        var detailsStack = new VerticalStackLayout { Spacing = 6 };
        detailsStack.Children.Add(new Label { Text = "Expense Details", Style = (Style)FindResource("TitleMedium") });
        detailsStack.Children.Add(commissionlabel);
        detailsStack.Children.Add(marketfeeslabel);
        detailsStack.Children.Add(rdflabel);
        detailsStack.Children.Add(bardanalabel);
        detailsStack.Children.Add(lagalabel);

        detailedExpensesFrame = new Frame
        {
            Style = (Style)FindResource("Card"),
            IsVisible = false,
            Content = detailsStack
        };

        // Actions for an existing entry
        var deleteButton = new Button
        {
            Text = "Delete Entry",
            BackgroundColor = (Color)FindResource("Error"),
            TextColor = Colors.White,
            CornerRadius = 8,
            HorizontalOptions = LayoutOptions.FillAndExpand
        };
        deleteButton.Clicked += OnDeleteEntryClicked;

        var printButton = new Button
        {
            Text = "Print",
            Style = (Style)FindResource("AccentButton"),
            HorizontalOptions = LayoutOptions.FillAndExpand
        };
        printButton.Clicked += OnSaveandPrintClicked;

        modifyActionsRow = new HorizontalStackLayout { IsVisible = false, Spacing = 12 };
        modifyActionsRow.Children.Add(deleteButton);
        modifyActionsRow.Children.Add(printButton);

        // Save actions
        var saveButton = new Button
        {
            Text = "Save",
            Style = (Style)FindResource("PrimaryButton"),
            HorizontalOptions = LayoutOptions.FillAndExpand
        };
        saveButton.Clicked += OnSaveClicked;

        var savePrintButton = new Button
        {
            Text = "Save & Print",
            Style = (Style)FindResource("AccentButton"),
            HorizontalOptions = LayoutOptions.FillAndExpand
        };
        savePrintButton.Clicked += OnSaveandPrintClicked;

        var saveRow = new HorizontalStackLayout { Spacing = 12 };
        saveRow.Children.Add(saveButton);
        saveRow.Children.Add(savePrintButton);

        var rootStack = new VerticalStackLayout { Padding = new Thickness(12), Spacing = 8 };
        rootStack.Children.Add(searchCard);
        rootStack.Children.Add(inputCard);
        rootStack.Children.Add(summaryCard);
        rootStack.Children.Add(detailedExpensesFrame);
        rootStack.Children.Add(modifyActionsRow);
        rootStack.Children.Add(saveRow);

        pageScrollView = new ScrollView { Content = rootStack };

        Content = pageScrollView;
    }
}
