/*
 * A sale entry page. It loads accounts and items from App.Database each time it appears and offers
 * a search dropdown for each. It recomputes the amount and expenses whenever an input changes. On
 * save it writes the sale and a matching customer ledger row, then refreshes ledger balances, and
 * it can print a slip over Bluetooth. Calculate fills the shared amount fields that SaveSaleAsync
 * stores. SaveSaleAsync leaves the saved sale in _editingSale, where the print path reads it
 * before ClearForm resets the form.
 */
using solver.mandi.app.ui.Services;
using solver.mandi.app.ui.ViewModels;
using solver.mandi.shared.Models;
using System.Text;

namespace solver.mandi.app.ui.Pages;

public partial class SalePage : ContentPage
{
    /// <summary>
    /// Cached lists, reloaded in OnAppearing; both dropdown filters search these in memory rather
    /// than the database.
    /// </summary>
    private List<AccountModel> _allAccounts = new();
    private List<ItemModel> _allItems = new();
    /// <summary>
    /// Null whenever the user types in the entry; only a dropdown pick, PreSelectAccount or the
    /// edit load sets it, and SaveSaleAsync refuses to save while it is null.
    /// </summary>
    private AccountModel? _selectedAccount;
    private ItemModel? _selectedItem;
    /// <summary>
    /// Non-null means the form edits an existing sale. After a successful save it holds the saved
    /// sale until ClearForm sets it back to null.
    /// </summary>
    private SaleModel? _editingSale;
    /// <summary>
    /// Set true around code-driven Text changes so the TextChanged handlers skip clearing the
    /// selection and refiltering.
    /// </summary>
    private bool _settingAccountText;
    private bool _settingItemText;
    /// <summary>
    /// Written by Calculate and read by SaveSaleAsync, so Calculate must run before these are
    /// stored.
    /// </summary>
    private double _amount, _commission, _marketFees, _rdf, _bardana, _laga;

    public SalePage()
    {
        InitializeComponent();
        // Index 0 is "Nug", so quantities are priced per nug until the user picks another unit.
        perPicker.SelectedIndex = 0;
    }

    public SalePage(SaleModel saleToEdit) : this()
    {
        // Only stored here; the form is filled in OnAppearing, after the account and item lists
        // have loaded.
        _editingSale = saleToEdit;
    }

    public void PreSelectAccount(AccountModel account)
    {
        _settingAccountText = true;
        _selectedAccount = account;
        accountEntry.Text = account.AccountName;
        _settingAccountText = false;
    }

    /// <summary>
    /// Runs on every appearance, so the lists are refetched each time and an edited sale's values
    /// are written back into the form.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        _allAccounts = await App.Database.GetAllAsync<AccountModel>();
        _allItems = await App.Database.GetAllAsync<ItemModel>();

        if (_editingSale != null)
        {
            datePicker.Date = _editingSale.EntryDate;
            _settingAccountText = true;
            accountEntry.Text = _editingSale.AccountName;
            _settingAccountText = false;
            // The account is matched by AccountID, but the item by name, because the sale keeps
            // only ItemName; if no item has that name, _selectedItem stays null and saving is
            // refused.
            _selectedAccount = _allAccounts.FirstOrDefault(c => c.AccountID == _editingSale.AccountID);
            _settingItemText = true;
            itemEntry.Text = _editingSale.ItemName;
            _settingItemText = false;
            _selectedItem = _allItems.FirstOrDefault(i => i.ItemName == _editingSale.ItemName);
            // These assignments raise the input handlers, so Calculate reruns with the item rates
            // already resolved above.
            perPicker.SelectedItem = _editingSale.Per;
            nugEntry.Text = _editingSale.Nug.ToString();
            kgEntry.Text = _editingSale.Kg.ToString();
            rateEntry.Text = _editingSale.Price.ToString();
            accountDropdown.IsVisible = false;
            itemDropdown.IsVisible = false;
            // The Delete and Print buttons appear only while an existing sale is loaded.
            modifyActionsRow.IsVisible = true;
        }
    }

    private void OnAccountFocused(object sender, FocusEventArgs e)
    {
        accountListView.ItemsSource = _allAccounts;
        accountDropdown.IsVisible = _allAccounts.Any();
    }

    private void OnAccountUnfocused(object sender, FocusEventArgs e)
    {
        // The 150 ms delay lets a tap on a dropdown row land before the dropdown hides. The
        // continuation runs off the UI thread, so the hide is marshalled back to it.
        _ = Task.Delay(150).ContinueWith(_ => MainThread.BeginInvokeOnMainThread(() => accountDropdown.IsVisible = false));
    }

    private void OnAccountTextChanged(object sender, TextChangedEventArgs e)
    {
        if (_settingAccountText) return;
        // Any typed change drops the chosen customer, so a name typed but never picked from the
        // list fails validation.
        _selectedAccount = null;
        // Case-insensitive substring match: "ram" matches "Ramesh". An empty filter shows every
        // account, and accounts with a null name never match.
        var filter = e.NewTextValue?.ToLower() ?? "";
        var filtered = string.IsNullOrEmpty(filter)
            ? _allAccounts
            : _allAccounts.Where(a => a.AccountName?.ToLower().Contains(filter) == true).ToList();
        accountListView.ItemsSource = filtered;
        accountDropdown.IsVisible = filtered.Any();
    }

    private void OnAccountSelected(object sender, EventArgs e)
    {
        // Row taps arrive from a Frame whose BindingContext is that row's account; other senders
        // are ignored.
        if (sender is Frame frame &&
            frame.BindingContext is AccountModel selected)
        {
            _settingAccountText = true;
            _selectedAccount = selected;
            accountEntry.Text = selected.AccountName;
            _settingAccountText = false;
            accountDropdown.IsVisible = false;
            // Unfocusing raises OnAccountUnfocused, which hides the dropdown again after its
            // delay.
            accountEntry.Unfocus();
        }
    }

    private void OnItemFocused(object sender, FocusEventArgs e)
    {
        itemListView.ItemsSource = _allItems;
        itemDropdown.IsVisible = _allItems.Any();
    }

    private void OnItemUnfocused(object sender, FocusEventArgs e)
    {
        _ = Task.Delay(150).ContinueWith(_ => MainThread.BeginInvokeOnMainThread(() => itemDropdown.IsVisible = false));
    }

    private void OnItemTextChanged(object sender, TextChangedEventArgs e)
    {
        if (_settingItemText) return;
        _selectedItem = null;
        // Clearing the item drops all expense rates to zero, so the totals are recomputed at once.
        Calculate();
        var filter = e.NewTextValue?.ToLower() ?? "";
        var filtered = string.IsNullOrEmpty(filter)
            ? _allItems
            : _allItems.Where(i => i.ItemName?.ToLower().Contains(filter) == true).ToList();
        itemListView.ItemsSource = filtered;
        itemDropdown.IsVisible = filtered.Any();
    }

    private void OnItemSelected(object sender, EventArgs e)
    {
        if (sender is Frame frame &&
            frame.BindingContext is ItemModel selected)
        {
            _settingItemText = true;
            _selectedItem = selected;
            itemEntry.Text = selected.ItemName;
            _settingItemText = false;
            itemDropdown.IsVisible = false;
            itemEntry.Unfocus();
            // Recomputes with the newly chosen item's commission and fee rates.
            Calculate();
        }
    }

    private void OnInputChanged(object sender, TextChangedEventArgs e) => Calculate();

    private void OnPerChanged(object sender, EventArgs e) => Calculate();

    // Basic amount by the Per unit; Commission, MarketFees and RDF are percents of it, Bardana and Laga are per nug.
    private void Calculate()
    {
        // A failed parse leaves 0, so a blank or non-numeric entry counts as zero.
        double.TryParse(nugEntry.Text, out double nug);
        double.TryParse(kgEntry.Text, out double kg);
        double.TryParse(rateEntry.Text, out double rate);

        // For Per "20 Kg" with kg 100 and rate 300, the amount is 100 / 20 * 300 = 1500. "Nug", a
        // null selection or any other text falls to nug * rate.
        _amount = (perPicker.SelectedItem as string) switch
        {
            "Kg" => kg * rate,
            "5 Kg" => kg / 5 * rate,
            "10 Kg" => kg / 10 * rate,
            "20 Kg" => kg / 20 * rate,
            "40 Kg" => kg / 40 * rate,
            "Qntl" => kg / 100 * rate,
            _ => nug * rate
        };

        // With no item selected, every rate is 0 and all expenses come out zero.
        double commission = _selectedItem?.Commission ?? 0, marketFees = _selectedItem?.MarketFees ?? 0, rdf = _selectedItem?.RDF ?? 0;
        double bardana = _selectedItem?.Bardana ?? 0, laga = _selectedItem?.Laga ?? 0;
        // With amount 1500 and commission 6, the commission is 90; with 10 nug and bardana 5, the
        // bardana is 50.
        _commission = _amount * commission / 100;
        _marketFees = _amount * marketFees / 100;
        _rdf = _amount * rdf / 100;
        _bardana = nug * bardana;
        _laga = nug * laga;
        var exp = _commission + _marketFees + _rdf + _bardana + _laga;

        amountLabel.Text = $"₹{_amount:N2}";
        expLabel.Text = $"₹{exp:N2}";
        // The net total adds the expenses to the basic amount rather than subtracting them.
        netLabel.Text = $"₹{_amount + exp:N2}";

        commissionlabel.Text = $"Commission ({commission}%): ₹{_commission:N2}";
        marketfeeslabel.Text = $"Market Fees ({marketFees}%): ₹{_marketFees:N2}";
        rdflabel.Text = $"RDF ({rdf}%): ₹{_rdf:N2}";
        bardanalabel.Text = $"Bardana (₹{bardana}/nug): ₹{_bardana:N2}";
        lagalabel.Text = $"Laga (₹{laga}/nug): ₹{_laga:N2}";
        // The detail card shows only when the total expense is positive.
        detailedExpensesFrame.IsVisible = exp > 0;
    }

    private async Task<bool> SaveSaleAsync()
    {
        if (_selectedAccount == null || _selectedItem == null)
        {
            await DisplayAlert("Validation", "Please select a customer and an item.", "OK"); return false;
        }
        var per = perPicker.SelectedItem as string ?? "Nug";
        double.TryParse(nugEntry.Text, out double nug);
        double.TryParse(kgEntry.Text, out double kg);
        double.TryParse(rateEntry.Text, out double rate);
        // "Nug" needs a positive nug count and every other unit needs a positive kg; the rate is
        // not checked, so a zero-rate sale saves.
        if ((per == "Nug" ? nug : kg) <= 0)
        {
            await DisplayAlert("Validation", per == "Nug" ? "Please enter Nug." : "Please enter Kg.", "OK"); return false;
        }

        // Recomputes so the stored figures match the current entries even if no change event fired
        // since the last calculation.
        Calculate();
        // Captured before the account is overwritten so that, when an edit moves the sale to
        // another customer, the old customer's balance is also refreshed.
        var oldAccountId = _editingSale?.AccountID;
        // Reusing the edited instance carries its Id into the save.
        var sale = _editingSale ?? new SaleModel();
        sale.EntryDate = datePicker.Date ?? DateTime.Today;
        sale.AccountID = _selectedAccount.AccountID;
        sale.AccountName = _selectedAccount.AccountName;
        sale.ItemName = _selectedItem.ItemName;
        sale.Nug = nug;
        sale.Kg = kg;
        sale.Price = rate;
        sale.Per = per;
        sale.Commission = _commission;
        sale.MarketFees = _marketFees;
        sale.RDF = _rdf;
        // Receives the total bardana (nug times the item's per-nug rate), and Laga likewise.
        sale.BardanaPerNug = _bardana;
        sale.LagaPerNug = _laga;
        sale.Exp = _commission + _marketFees + _rdf + _bardana + _laga;
        sale.NetAmount = _amount + sale.Exp;

        await App.Database.SaveAsync(sale);
        if (sale.Id != 0)
        {
            // Existing 'Sale' ledger rows for this sale are removed first, so an edit replaces its
            // row instead of adding a second one.
            await App.Database.QueryAsync<CustomerLedgerModel>("DELETE FROM CustomerLedger WHERE particulars = 'Sale' AND MainID = ?", sale.Id);
            var ledger = new CustomerLedgerModel
            {
                EntryDate = sale.EntryDate,
                AccountID = sale.AccountID,
                AccountName = sale.AccountName,
                ShortNarration = $"{sale.ItemName} {sale.Nug} Nug {sale.Kg} Kg @ {sale.Price}/{sale.Per}",
                particulars = "Sale",
                dr = sale.NetAmount.ToString("0.00"),
                cr = "0.00",
                MainID = sale.Id
            };
            await App.Database.SaveAsync(ledger);
        }
        await App.Database.UpdateLedgerClosingBalanceAsync(sale.AccountID);
        if (oldAccountId != null && oldAccountId != sale.AccountID)
            await App.Database.UpdateLedgerClosingBalanceAsync(oldAccountId.Value);

        // Keeps the saved sale so the print path can read it; ClearForm clears it afterwards.
        _editingSale = sale;
        return true;
    }

    private async void OnSaveClicked(object sender, EventArgs e)
    {
        // Read before saving, since SaveSaleAsync sets _editingSale and would make every save look
        // like an update.
        var isNew = _editingSale == null;
        if (!await SaveSaleAsync())
            return;

        await DisplayAlert("Success", isNew ? "Sale saved." : "Sale updated.", "OK");
        ClearForm();
    }

    private async void OnSaveandPrintClicked(object sender, EventArgs e)
    {
        // Non-null here after a successful save, because SaveSaleAsync refuses a missing account.
        var selectedAccount = _selectedAccount;
        if (!await SaveSaleAsync())
            return;

        var settings = (await App.Database.GetAllAsync<SettingsModel>())
            .FirstOrDefault();
        string shopName = "";
        if (settings != null)
        {
            // Only the first settings row is used; without one, the slip header line is empty.
            shopName = settings.CompanyName + ", " + settings.City + " \n " + settings.MobileNumber + " \n";
        }

        var printData = GetPrintData(
            shopName,
            selectedAccount.AccountName ?? string.Empty,
            selectedAccount.Phone ?? string.Empty,
            selectedAccount.City ?? string.Empty,
            _editingSale);

        await PrintReceiptAsync(printData);
        ClearForm();
    }

    private string GetPrintData(string companyName, string customerName, string mobile, string area, SaleModel sale)
    {
        // ESC/POS commands
        byte[] boldOn = new byte[] { 27, 69, 1 };
        byte[] boldOff = new byte[] { 27, 69, 0 };
        var sb = new StringBuilder();
        sb.Append("--------------------------------\n");
        sb.Append(companyName);
        sb.Append("\n");
        sb.Append("--------------------------------\n");
        sb.Append("SALE SLIP\n");
        sb.Append("--------------------------------\n");
        sb.Append($"Date   : {sale.EntryDate:dd-MM-yyyy}\n");
        // The command bytes all map one-to-one to ASCII characters, so they are placed in the text
        // around the customer name.
        sb.Append(Encoding.ASCII.GetString(boldOn));
        sb.Append($"{customerName}\n");
        sb.Append(Encoding.ASCII.GetString(boldOff));
        sb.Append($"{area}  {mobile}\n");
        sb.Append("--------------------------------\n");
        sb.Append($"Item   : {sale.ItemName}\n");
        sb.Append($"Nug    : {sale.Nug}   Kg : {sale.Kg}\n");
        sb.Append($"Rate   : {sale.Price} / {sale.Per}\n");
        // Subtracting the expenses from the net recovers the basic amount.
        sb.Append($"Amount : {sale.NetAmount - sale.Exp:0.00}\n");
        sb.Append($"Exp.   : {sale.Exp:0.00}\n");
        sb.Append("--------------------------------\n");
        sb.Append(Encoding.ASCII.GetString(boldOn));
        sb.Append($"Net    : {sale.NetAmount:0.00}\n");
        sb.Append(Encoding.ASCII.GetString(boldOff));
        sb.Append("--------------------------------\n");
        sb.Append("\n\n");
        return sb.ToString();
    }

    /// <summary>
    /// A new printer service is created for each print. It is initialized first, and printing is
    /// attempted only after a successful initialization. Every failure, including exceptions, ends
    /// in an alert, so the async void callers never see an exception.
    /// </summary>
    private async Task PrintReceiptAsync(string myReceiptData)
    {
        try
        {
            var printerService = new BluetoothPrinterService();
            bool isInitialized = await printerService.InitializePrinterAsync();

            if (isInitialized)
            {
                bool success = await printerService.PrintReceiptAsync(myReceiptData);

                if (!success)
                {
                    await DisplayAlert("Error", "Bluetooth print failed. Please retry.", "OK");
                }
            }
            else
            {
                await DisplayAlert("Error", "Could not connect to a suitable Bluetooth printer. Please ensure a printer is paired.", "OK");
            }
        }
        catch (Exception)
        {
            await DisplayAlert("Error", "Printing encountered an unexpected error.", "OK");
        }
    }

    /// <summary>
    /// Setting the entries to empty raises their TextChanged handlers with the guards off, which
    /// clears the selections and can reopen the dropdowns, so both are hidden again afterwards. The
    /// final Calculate resets the labels to zero.
    /// </summary>
    private void ClearForm()
    {
        _editingSale = null;
        modifyActionsRow.IsVisible = false;
        datePicker.Date = DateTime.Today;
        accountEntry.Text = "";
        itemEntry.Text = "";
        nugEntry.Text = "";
        kgEntry.Text = "";
        rateEntry.Text = "";
        perPicker.SelectedIndex = 0;
        _selectedAccount = null;
        _selectedItem = null;
        accountDropdown.IsVisible = false;
        itemDropdown.IsVisible = false;
        accountEntry.Unfocus();
        itemEntry.Unfocus();
        Calculate();
    }

    private async void OnDeleteEntryClicked(object sender, EventArgs e)
    {
        // An entry with no Id has nothing stored to delete.
        if (_editingSale == null || _editingSale.Id == 0) return;
        bool confirmed = await DisplayAlert("Delete", "Delete this sale entry?", "Delete", "Cancel");
        if (!confirmed) return;
        // Ledger rows are removed before the sale, and the balance is recomputed last so it
        // reflects both deletions.
        await App.Database.QueryAsync<CustomerLedgerModel>("DELETE FROM CustomerLedger WHERE particulars='Sale' AND MainID=?", _editingSale.Id);
        await App.Database.DeleteAsync(_editingSale);
        await App.Database.UpdateLedgerClosingBalanceAsync(_editingSale.AccountID);
        await DisplayAlert("Deleted", "Sale entry deleted.", "OK");
        // Returns to the previous page instead of clearing the form, since the edited sale no
        // longer exists.
        await Navigation.PopAsync();
    }
    /// <summary>
    /// Assigned once in InitializeComponent and read by the handlers above.
    /// </summary>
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
    internal BoxView OverlayTouchBlocker { get; private set; }
    internal Grid BackdropMenu { get; private set; }
    internal Frame MenuContainer { get; private set; }
    internal VerticalStackLayout AccountSelectionView { get; private set; }
    internal VerticalStackLayout ReportView { get; private set; }
    internal Grid BackdropAccount { get; private set; }
    internal Frame AccountPopupContainer { get; private set; }

    /// <summary>
    /// Builds the whole page in code and wires each control's events to the handlers above. The
    /// menu and account overlays are created hidden and input-transparent, so they block no touches
    /// on the form.
    /// </summary>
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
            ItemTemplate = CreateAccountItemTemplate()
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
            ItemTemplate = CreateItemCommissionTemplate()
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

        // Overlays of the more menu and the account popup: hidden until shown
        OverlayTouchBlocker = new BoxView { Color = Colors.Transparent, Opacity = 0, InputTransparent = true };

        AccountSelectionView = new VerticalStackLayout { Spacing = 6 };
        ReportView = new VerticalStackLayout { Spacing = 6, IsVisible = false, InputTransparent = true, Opacity = 0 };
        var menuStack = new Grid();
        menuStack.Children.Add(AccountSelectionView);
        menuStack.Children.Add(ReportView);
        MenuContainer = new Frame { Style = (Style)FindResource("Card"), Scale = 0.6, VerticalOptions = LayoutOptions.Center, Content = menuStack };
        BackdropMenu = new Grid { IsVisible = false, InputTransparent = true, Opacity = 0, BackgroundColor = Color.FromArgb("#80000000") };
        BackdropMenu.Children.Add(MenuContainer);

        AccountPopupContainer = new Frame { Style = (Style)FindResource("Card"), Scale = 0.6, VerticalOptions = LayoutOptions.Center };
        BackdropAccount = new Grid { IsVisible = false, InputTransparent = true, Opacity = 0, BackgroundColor = Color.FromArgb("#80000000") };
        BackdropAccount.Children.Add(AccountPopupContainer);

        var rootGrid = new Grid();
        rootGrid.Children.Add(pageScrollView);
        rootGrid.Children.Add(OverlayTouchBlocker);
        rootGrid.Children.Add(BackdropMenu);
        rootGrid.Children.Add(BackdropAccount);

        Content = rootGrid;
    }
}
