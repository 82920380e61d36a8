/*
 * Drives a dashboard screen in three parts. Each time the page appears, it totals today's sales
 * and receipts, positive outstanding balances and crates out from the local database. It also runs
 * a rate ticker that requests 30 mandi rates over HTTP and cycles them every three seconds with a
 * fade and a row of dots. The ticker fields are shared by the appearance handlers, the fetch and
 * the timer tick, and a running flag gates each tick. Pull from PC replaces the local items, crate
 * types and accounts with downloaded JSON, and Send to PC uploads local sales, receipts, payments
 * and crate receipts and then clears those tables.
 */
using System.Net.Http.Headers;
using Microsoft.Maui.Layouts;
using Newtonsoft.Json;
using solver.mandi.app.ui.Models;
using solver.mandi.shared.Models;

namespace solver.mandi.app.ui.Pages;

public partial class DashboardPage : ContentPage
{
    /// <summary>
    /// Position of the slide now shown in _tickerRates; the tick advances it modulo the list size,
    /// so it stays in range while the list is non-empty.
    /// </summary>
    private int _tickerIndex = 0;
    private IDispatcherTimer? _tickerTimer;
    private List<MandiRate> _tickerRates = new();
    /// <summary>
    /// Checked by every timer tick, so a tick already queued when the page disappears does nothing.
    /// </summary>
    private bool _tickerRunning;
    public DashboardPage()
    {
        InitializeComponent();
    }
    
    /// <summary>
    /// Stats are awaited first, then the ticker fetch is started without awaiting so a slow network
    /// call does not hold up the page. On later visits the cached rates and timer resume from the
    /// slide where they stopped, with no new fetch.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        PcSyncSection.IsVisible = App.isStandAlone != true;
        await LoadStatsAsync();
        // Only reload rates if not already loaded (preserves rate between navigations)
        if (_tickerRates.Count == 0)
        {
            _ = StartTickerAsync();
        }
        else
        {
            _tickerRunning = true;
            _tickerTimer?.Start();
        }
    }



    /// <summary>
    /// Stopping the timer and clearing the flag together pauses the ticker while the page is
    /// hidden; OnAppearing undoes both.
    /// </summary>
    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        _tickerTimer?.Stop();
        _tickerRunning = false;
    }
    /// <summary>
    /// Fetches the rates, resets the ticker to the first slide and creates a fresh three-second
    /// timer. A failed request or a null or empty payload leaves an empty list, so only the "No
    /// rates available" text is shown and no timer is made; the empty list also makes the next
    /// OnAppearing try the fetch again.
    /// </summary>
    private async Task StartTickerAsync()
    {
        _tickerTimer?.Stop(); // cancel any running timer before restart
        _tickerRunning = false;
        try
        {
            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
            var url = "https://mandi-portal.example/mandiapp/rates/api/mandi-rates.php?limit=30";
            var response = await client.GetStringAsync(url);
            var result = JsonConvert.DeserializeObject<RatesResponse>(response);
            _tickerRates = result?.Data ?? new List<MandiRate>();
        }
        catch
        {
            _tickerRates = new List<MandiRate>();
        }

        if (_tickerRates.Count == 0)
        {
            TickerItem.Text = "No rates available";
            return;
        }

        BuildDots();
        _tickerIndex = 0;
        _tickerRunning = true;
        ShowTickerSlide(_tickerIndex);

        _tickerTimer?.Stop(); // a start that ended while this one waited made a timer: only one runs
        _tickerTimer = Dispatcher.CreateTimer();
        _tickerTimer.Interval = TimeSpan.FromSeconds(3);
        // Each tick steps the index with wrap-around: with 30 rates, index 29 becomes 0. The fade
        // in AnimateTickerTransition then shows the new slide.
        _tickerTimer.Tick += async (_, _) =>
        {
            if (!_tickerRunning) return;
            _tickerIndex = (_tickerIndex + 1) % _tickerRates.Count;
            await AnimateTickerTransition();
        };
        _tickerTimer.Start();
    }


    /// <summary>
    /// At most 8 dots are built even with more rates, and the first starts highlighted to match
    /// slide 0.
    /// </summary>
    private void BuildDots()
    {
        TickerDots.Children.Clear();
        int count = Math.Min(_tickerRates.Count, 8);
        for (int i = 0; i < count; i++)
        {
            var dot = new BoxView
            {
                WidthRequest = 6,
                HeightRequest = 6,
                CornerRadius = 3,
                Color = i == 0 ? Colors.White : Color.FromArgb("#4CAF50"),
                VerticalOptions = LayoutOptions.Center
            };
            TickerDots.Children.Add(dot);
        }
    }

    /// <summary>
    /// The highlighted dot is the slide index modulo the dot count, so dots repeat for long lists:
    /// with 8 dots, slide 10 lights dot 2.
    /// </summary>
    private void UpdateDots()
    {
        int count = TickerDots.Children.Count;
        for (int i = 0; i < count; i++)
        {
            if (TickerDots.Children[i] is BoxView dot)
                dot.Color = i == (_tickerIndex % count) ? Colors.White : Color.FromArgb("#4CAF50");
        }
    }

    /// <summary>
    /// The bag price falls back to Rate when RateNug is zero or less, and the per-kg line falls
    /// back to the Unit text when RateKg is zero or less. For example, RateNug 0 and Rate 2400
    /// shows "₹2,400".
    /// </summary>
    private void ShowTickerSlide(int index)
    {
        var rate = _tickerRates[index];
        TickerItem.Text = rate.Item;
        TickerLocation.Text = $"📍 {rate.City}" + (string.IsNullOrWhiteSpace(rate.State) ? "" : $", {rate.State}");
        TickerRateNug.Text = rate.RateNug > 0 ? $"₹{rate.RateNug:N0}" : $"₹{rate.Rate:N0}";
        TickerRateKg.Text = rate.RateKg > 0 ? $"₹{rate.RateKg:N2}/kg" : rate.Unit;
        UpdateDots();
    }

    /// <summary>
    /// The frame is dimmed before the labels change and brought back after, so the text switch
    /// happens while it is faded.
    /// </summary>
    private async Task AnimateTickerTransition()
    {
        await MandiTickerFrame.FadeTo(0.35, 160);
        ShowTickerSlide(_tickerIndex);
        await MandiTickerFrame.FadeTo(1, 200);
    }


    /// <summary>
    /// The timer is stopped before leaving; OnAppearing starts it again when this page is shown
    /// again.
    /// </summary>
    private async void OnMandiTickerTapped(object sender, TappedEventArgs e)
    {
        _tickerTimer?.Stop();
        await Shell.Current.GoToAsync("MandiRatesPage");
    }
    /// <summary>
    /// Loads whole tables and filters them in memory against today's date. Any exception is shown
    /// in an alert, and the labels keep their previous text.
    /// </summary>
    private async Task LoadStatsAsync()
    {
        try
        {
            var today = DateTime.Today;

            // Today's sales
            var sales = await App.Database.GetAllAsync<SaleModel>();
            var todaySales = sales.Where(s => s.EntryDate.Date == today).Sum(s => s.NetAmount);

            // Today's receipts
            var receipts = await App.Database.GetAllAsync<ReceiptModel>();
            // Receipts with no entry date are skipped rather than counted.
            var todayReceipts = receipts.Where(r => r.EntryDate.HasValue && r.EntryDate.Value.Date == today).Sum(r => r.Amount);

            // Outstanding from accounts (positive balance)
            var accounts = await App.Database.GetAllAsync<AccountModel>();
            // Only positive closing balances are added, so credit balances do not reduce the
            // figure: balances 500, -200 and 300 give 800. Nulls count as zero.
            var outstanding = accounts
                .Where(a => a.ledgerclosingbalance.GetValueOrDefault() > 0)
                .Sum(a => a.ledgerclosingbalance.GetValueOrDefault());

            // Crates out from accounts (sum of positive crate balances)
            var cratesOut = accounts.Where(a => a.cratebalance.GetValueOrDefault() > 0).Sum(a => a.cratebalance.GetValueOrDefault());

            // Update UI
            salesAmountLabel.Text = $"₹{todaySales:N0}";
            receiptsAmountLabel.Text = $"₹{todayReceipts:N0}";
            outstandingAmountLabel.Text = $"₹{outstanding:N0}";
            cratesOutLabel.Text = $"{cratesOut:N0}";
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", ex.Message, "OK");
        }
    }


    private void OnSearchTextChanged(object sender, TextChangedEventArgs e)
    {
    }

    private async void OnProfileClicked(object sender, EventArgs e)
    {
        await Navigation.PushModalAsync(new NavigationPage(new SecuritySettingsPage()));
    }
    private async void OnCustomersClicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new CustomerListPage());
    }

    private async void OnItemsClicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new ItemListPage());
    }

    private async void OnCrateMarkaClicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new CrateTypeListPage());
    }

    private async void OnSettingsClicked(object sender, EventArgs e)
    {
        await DisplayAlert("Settings", "Settings page coming soon!", "OK");
    }

    private async void OnSaleClicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new SalePage());
    }
    private async void OnReceiptClicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new ReceiptPage(null));
    }

    private async void OnPaymentClicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new PaymentPage());
    }

    private async void OnCustomerLedgerClicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new CustomerLedger());
    }

    private async void OnSaleRegisterClicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new SaleRegisterPage());
    }

    private async void OnOutstandingClicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new OutstandingPage());
    }

    private async void OnInventoryClicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new InventoryPage());
    }
    
    /// <summary>
    /// These wrappers call the matching handler without awaiting it; since that handler is async
    /// void, its navigation runs on its own.
    /// </summary>
    private async void CustomersClicked(object sender, EventArgs e)
    {
        OnCustomersClicked(sender, e);
    }

    private async void CustomersListClicked(object sender, EventArgs e)
    {
        OnCustomersClicked(sender, e);
    }

    private async void ItemsClicked(object sender, EventArgs e)
    {
        OnItemsClicked(sender, e);
    }

    private async void ItemsListClicked(object sender, EventArgs e)
    {
        OnItemsClicked(sender, e);
    }

    private async void SaleClicked(object sender, EventArgs e)
    {
        OnSaleClicked(sender, e);
    }
    
    private async void CustomerLedgerClicked(object sender, EventArgs e)
    {
        OnCustomerLedgerClicked(sender, e);
    }

    private async void SaleRegisterClicked(object sender, EventArgs e)
    {
        OnSaleRegisterClicked(sender, e);
    }

    private async void OnBillsClicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new InventoryPage());
    }
    /// <summary>
    /// Runs three independent syncs in order, each in its own try block, so a failure in one is
    /// reported and the next still runs. A table is cleared and refilled only when its download
    /// holds at least one row. An empty or null result leaves the existing local data untouched.
    /// </summary>
    private async void OnPullFromPCClicked(object sender, EventArgs e)
    {
        if (App.isStandAlone == true)
        {
            await Navigation.PushModalAsync(new NavigationPage(new ConnectToPCPage()));
            return;
        }

        // With no license number the download URLs use the fallback "0000".
        var licenseno = App.LicenseNo ?? "0000";

        // 1) Sync Products / Items
        try
        {
            var productsUrl = $"https://mandi-portal.example/mandiapp/redapp/ra11_{licenseno}/items.json";
            using var client = new HttpClient();
            var productsJson = await client.GetStringAsync(productsUrl);

            var products = JsonConvert.DeserializeObject<List<solver.mandi.shared.Models.ItemModel>>(productsJson);

            if (products != null && products.Any())
            {
                // Clear old data to avoid duplicates
                await App.Database.DeleteAllAsync("Items");

                await App.Database.InsertAllAsync(products);
                await DisplayAlert("Success", $"{products.Count} products synced successfully.", "OK");
            }
            else
            {
                await DisplayAlert("Notice", "No products found in downloaded data.", "OK");
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", "Sync failed (items): " + ex.Message, "OK");
        }

        // 2) Sync Batches / Crates
        try
        {
            var batchesUrl = $"https://mandi-portal.example/mandiapp/redapp/ra11_{licenseno}/cratetype.json";
            using var client = new HttpClient();
            var batchesJson = await client.GetStringAsync(batchesUrl);

            var batches = JsonConvert.DeserializeObject<List<solver.mandi.shared.Models.CrateTypeModel>>(batchesJson);

            if (batches != null && batches.Any())
            {
                await App.Database.DeleteAllAsync("CrateType");

                await App.Database.InsertAllAsync(batches);
                await DisplayAlert("Success", $"{batches.Count} crates synced successfully.", "OK");
            }
            else
            {
                await DisplayAlert("Notice", "No crates found in downloaded data.", "OK");
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", "Sync failed (batches): " + ex.Message, "OK");
        }

        // 3) Sync Parties / Accounts
        try
        {
            var accountsUrl = $"https://mandi-portal.example/mandiapp/redapp/ra11_{licenseno}/account.json";
            using var client = new HttpClient();
            var accountsJson = await client.GetStringAsync(accountsUrl);

            var accounts = JsonConvert.DeserializeObject<List<AccountModel>>(accountsJson);

            if (accounts != null && accounts.Any())
            {
                foreach (var acc in accounts)
                {
                    // Closing balances are seeded from the downloaded balances, with null as zero;
                    // LoadStatsAsync reads ledgerclosingbalance for the outstanding total.
                    acc.ledgerclosingbalance = acc.ledgerbalance ?? 0;
                    acc.crateclosingbalance = acc.cratebalance ?? 0;
                }
                await App.Database.DeleteAllAsync("Account");

                await App.Database.InsertAllAsync(accounts);
                await DisplayAlert("Success", $"{accounts.Count} accounts synced successfully.", "OK");
            }
            else
            {
                await DisplayAlert("Notice", "No accounts found in downloaded data.", "OK");
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", "Sync failed (accounts): " + ex.Message, "OK");
        }
    }


    private async void OnReceiptListClicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new RecPage());
    }

    private async void OnPaymentListClicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new PayPage());
    }

    private async void OnCrateReceiptClicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new CrateReceiptPage(null));
    }
    private async void OnCrateReceiptListClicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new CrtPage());
    }

    private async void OnCrateIssueClicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new CrateIssuePage(null));
    }

    private async void OnCrateIssueListClicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new CrateIssueList());
    }

    private async void OnCrateLedgerClicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new CrateLedger());
    }
    
    private async void OnCrateBalanceListClicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new CrateBalanceListPage());
    }

    private async void OnBackupClicked(object sender, EventArgs e)
    {
        await DisplayAlert("Backup", "Backup functionality coming soon!", "OK");
    }

    private async void OnRestoreClicked(object sender, EventArgs e)
    {
        await DisplayAlert("Restore", "Restore functionality coming soon!", "OK");
    }
    
    /// <summary>
    /// Requires a settings row with a license number before anything is sent. All four tables are
    /// read and serialized first; then each non-empty one is uploaded in turn. If any upload
    /// throws, control jumps to the catch, so none of the local tables are cleared.
    /// </summary>
    private async void OnSendToPCClicked(object sender, EventArgs e)
    {
        var db = App.Database;
        var setting = (await db.GetAllAsync<SettingsModel>()).FirstOrDefault();
        if (setting == null || string.IsNullOrWhiteSpace(setting.LicNo))
        {
            await DisplayAlert("Error", "License number not found", "OK");
            return;
        }

        try
        {
            // 🔹 Load local sales DB
            var sales = await db.GetAllAsync<SaleModel>();
            var receipts = await db.GetAllAsync<ReceiptModel>();
            var payments = await db.GetAllAsync<PaymentModel>();
            var cratereceipts = await db.GetAllAsync<CrateReceiptModel>();
            var saleJson = JsonConvert.SerializeObject(sales);
            var receiptJson = JsonConvert.SerializeObject(receipts);
            var paymentJson = JsonConvert.SerializeObject(payments);
            var cratereceiptJson = JsonConvert.SerializeObject(cratereceipts);

            // One timestamp and one random suffix are shared by all four file names, so the files
            // from one send carry the same tag.
            var timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            var random = new Random().Next(1000, 9999);

            // An empty table serializes to "[]", so comparing against it skips the upload for
            // tables with no rows.
            if (saleJson != "[]")
            {
                // 🔹 Save and upload sales JSON
                await SaveAndUploadJsonAsync(saleJson, $"sales_{timestamp}_{random}.json");
            }
            if (receiptJson != "[]")
            {
                // 🔹 Save and upload receipt JSON
                await SaveAndUploadJsonAsync(receiptJson, $"receipt_{timestamp}_{random}.json");
            }
            if (paymentJson != "[]")
            {
                // 🔹 Save and upload payment JSON
                await SaveAndUploadJsonAsync(paymentJson, $"payment_{timestamp}_{random}.json");
            }
            if (cratereceiptJson != "[]")
            {
                // 🔹 Save and upload cratereceipts JSON
                await SaveAndUploadJsonAsync(cratereceiptJson, $"cratereceipts_{timestamp}_{random}.json");
            }

            // Clear local sales
            // Sales
            await db.DeleteAllAsync("Sale");

            // Receipts
            await db.DeleteAllAsync("Receipt");

            // Payments
            await db.DeleteAllAsync("Payment");

            // Cratereceipts
            await db.DeleteAllAsync("CrateReceipt");

            await DisplayAlert("Success", "Data uploaded successfully", "OK");
        }

        catch (Exception ex)
        {
            await DisplayAlert("Error", ex.Message, "OK");
        }
    }



    /// <summary>
    /// Writes the JSON to a cache subfolder, then posts that file as the "file" field of a
    /// multipart form to the license's upload endpoint. The license is read again from settings,
    /// falling back to "default" if none is found.
    /// </summary>
    private async Task SaveAndUploadJsonAsync(string json, string fileName)
    {
        // Save to cache folder
        var tempFolder = Path.Combine(FileSystem.CacheDirectory, "tempjson");
        if (!Directory.Exists(tempFolder))
            Directory.CreateDirectory(tempFolder);

        var tempFilePath = Path.Combine(tempFolder, fileName);
        File.WriteAllText(tempFilePath, json);

        // Upload directly from cache
        var licenseno = (await App.Database.GetAllAsync<SettingsModel>())?.FirstOrDefault()?.LicNo ?? "default";
        // Upload using multipart/form-data
        var uploadUrl = $"https://mandi-portal.example/mandiapp/redapp/ra11_{licenseno}/pdfreplace.php";
        using var client = new HttpClient();
        using var form = new MultipartFormDataContent();


        // The stream over the cached file is disposed along with the content when the method ends.
        using var fileContent = new StreamContent(File.OpenRead(tempFilePath));
        fileContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
        form.Add(fileContent, "file", fileName);

        var response = await client.PostAsync(uploadUrl, form);

        // A non-success status throws with the status code and the response body, and
        // OnSendToPCClicked catches it and shows it in an alert.
        if (!response.IsSuccessStatusCode)
        {
            var resultText = await response.Content.ReadAsStringAsync();
            throw new Exception($"Upload failed: {response.StatusCode}\n{resultText}");
        }
    }
}
