using Device;
using solver.mandi.shared.Models;

namespace solver.mandi.Tests;

public class DashboardTests
{
    /// <summary>
    /// Casts the named element to Label, so naming an element of another kind throws instead of
    /// returning text.
    /// </summary>
    static string Text(TextScreen screen, string name) => AppHost.View<Label>(screen, name).Text;

    [Fact] // job 26: dashboard
    public void Dashboard_shows_todays_figures_and_every_tile_opens_its_page()
    {
        // Taken once so that every seeded row is dated either today or yesterday. Only today's
        // rows may count toward the day's figures.
        var today = DateTime.Today;
        var screen = AppHost.StartActivated(seed: async db =>
        {
            // The second account holds a Cr balance (-200) and Lene/Dene crates of -3. The
            // expected outstanding is ₹1,500, not 1,300, and crates out is 7, not 4, so negative
            // balances are not netted into these figures.
            await db.SaveAsync(new AccountModel { AccountID = 1, AccountName = "Owes us", ledgerclosingbalance = 1500, cratebalance = 7 });
            await db.SaveAsync(new AccountModel { AccountID = 2, AccountName = "We owe", ledgerclosingbalance = -200, cratebalance = -3 });
            // The 10:00 sale counts toward today, while yesterday's 999 must be left out, which
            // gives ₹2,100. Receipts work the same way: 400 today counts and 50 yesterday does
            // not.
            await db.SaveAsync(new SaleModel { EntryDate = today.AddHours(10), AccountID = 1, NetAmount = 2100 });
            await db.SaveAsync(new SaleModel { EntryDate = today.AddDays(-1), AccountID = 1, NetAmount = 999 });
            await db.SaveAsync(new ReceiptModel { EntryDate = today, AccountID = 1, Amount = 400 });
            await db.SaveAsync(new ReceiptModel { EntryDate = today.AddDays(-1), AccountID = 1, Amount = 50 });
        });

        // Amounts show a rupee sign and a thousands separator, with no decimals.
        Assert.Equal("₹2,100", Text(screen, "salesAmountLabel"));
        Assert.Equal("₹400", Text(screen, "receiptsAmountLabel"));
        Assert.Equal("₹1,500", Text(screen, "outstandingAmountLabel"));
        Assert.Equal("7", Text(screen, "cratesOutLabel"));

        // Maps each tile's text to the type name of the page it should open. Inventory and
        // Customer Bills both lead to InventoryPage.
        var tiles = new Dictionary<string, string>
        {
            ["Customers"] = "CustomerListPage", ["Items"] = "ItemListPage", ["Crate Marka"] = "CrateTypeListPage",
            ["Sale"] = "SalePage", ["Receipt"] = "ReceiptPage", ["Payment"] = "PaymentPage",
            ["Crate Issue"] = "CrateIssuePage", ["Crate Receive"] = "CrateReceiptPage",
            ["Customer Ledger"] = "CustomerLedger", ["Sale Register"] = "SaleRegisterPage",
            ["Outstanding"] = "OutstandingPage", ["Inventory"] = "InventoryPage", ["Customer Bills"] = "InventoryPage",
            ["Receipt Book"] = "RecPage", ["Payment Book"] = "PayPage", ["Crate Receipt List"] = "CrtPage",
            ["Crate Issue List"] = "CrateIssueList", ["Crate Ledger"] = "CrateLedger", ["Crate Balance"] = "CrateBalanceListPage",
        };
        foreach (var (tile, page) in tiles)
        {
            screen.Tap(tile);
            // The tile's name is part of the compared tuple so that a failure message names the
            // tile that opened the wrong page.
            Assert.Equal((tile, page), (tile, screen.Page!.GetType().Name));
            screen.Back();
            // Checks that Back lands on the dashboard, because the next tile tap has to start from
            // there.
            Assert.Equal("DashboardPage", screen.Page!.GetType().Name);
        }
    }

    [Fact] // job 27: mandi ticker
    public void Ticker_cycles_the_rates_servers_rates_and_opens_Mandi_Rates()
    {
        var screen = AppHost.StartActivated();
        Assert.Equal(("Apple", "📍 Jaipur, Rajasthan", "₹1,394"),
            (Text(screen, "TickerItem"), Text(screen, "TickerLocation"), Text(screen, "TickerRateNug")));

        // Polls at most 40 × 200 ms = 8 s and stops as soon as the item changes. This leaves room
        // for the 3 s slide interval without waiting any longer than needed.
        for (var i = 0; i < 40 && Text(screen, "TickerItem") == "Apple"; i++)
            screen.Run("wait 200");    // the next slide comes every 3 s
        // The second slide is Green Chilli, shown with a per-kg rate.
        Assert.Equal(("Green Chilli", "₹29.40/kg"), (Text(screen, "TickerItem"), Text(screen, "TickerRateKg")));

        screen.Tap("MandiTickerFrame");
        Assert.Equal("MandiRatesPage", screen.Page!.GetType().Name);
    }

    [Fact] // job 28: pull from PC
    public void Pull_from_PC_replaces_items_crate_types_and_accounts_from_the_portal()
    {
        var screen = AppHost.StartActivated(standAlone: false, seed: async db =>
        {
            await db.SaveAsync(new ItemModel { ItemName = "Old item" });
            await db.SaveAsync(new CrateTypeModel { CrateTypeID = 9, CrateTypeName = "Old crate" });
            await db.SaveAsync(new AccountModel { AccountID = 9, AccountName = "Old account" });
        });

        screen.Tap("Pull from PC");
        // The three alerts come one after another, each for a single part of the pull (4, 3 and 3
        // rows). Each must be answered with OK before the next one is rendered.
        foreach (var synced in new[] { "4 products", "3 crates", "3 accounts" })
        {
            Assert.Contains($"{synced} synced successfully.", screen.Render());
            screen.Answer("OK");
        }

        Assert.Equal(new[] { "Onion", "Potato", "Tomato", "Apple" }, AppHost.All<ItemModel>().Select(i => i.ItemName));
        Assert.Equal(new[] { "Plastic Crate", "Wooden Peti", "Apple Box" }, AppHost.All<CrateTypeModel>().Select(c => c.CrateTypeName));
        var accounts = AppHost.All<AccountModel>();
        Assert.Equal(new[] { "Sharma Vegetables", "Gupta Fruit Co", "Patel Traders" }, accounts.Select(a => a.AccountName));
        // Balances and crate balances are copied from the portal's accounts in the same order as
        // the names.
        Assert.Equal(new double?[] { 12500, 4300, -1800 }, accounts.Select(a => a.ledgerclosingbalance));
        Assert.Equal(new double?[] { 20, 0, -5 }, accounts.Select(a => a.crateclosingbalance));

        // A standalone company has no PC to pull from: the PC Sync section is not shown.
        Assert.DoesNotContain("Pull from PC", AppHost.StartActivated().Render());
    }

    [Fact] // rule: a licence the portal does not know: each part of the pull fails with its alert and nothing is replaced
    public void Pull_from_PC_for_an_unknown_licence_keeps_the_local_masters()
    {
        var screen = AppHost.StartActivated(standAlone: false, seed: async db =>
        {
            var settings = (await db.GetAllAsync<SettingsModel>()).Single();
            settings.LicNo = "99999";
            await db.SaveAsync(settings);
            await db.SaveAsync(new ItemModel { ItemName = "Local item" });
        });

        screen.Tap("Pull from PC");
        // Each part of the pull fails with its own alert, labelled items, batches and accounts in
        // turn.
        foreach (var part in new[] { "items", "batches", "accounts" })
        {
            Assert.Contains($"Sync failed ({part}):", screen.Render());
            screen.Answer("OK");
        }
        // The item seeded locally is still the only item, so a failed pull leaves the masters
        // untouched.
        Assert.Equal("Local item", Assert.Single(AppHost.All<ItemModel>()).ItemName);
    }

    [Fact] // job 29: send to PC
    public void Send_to_PC_uploads_the_entries_as_json_files_and_clears_them()
    {
        var screen = AppHost.StartActivated(standAlone: false, seed: async db =>
        {
            await db.SaveAsync(new SaleModel { EntryDate = DateTime.Today, AccountID = 101, AccountName = "Sharma Vegetables", ItemName = "Onion", NetAmount = 2100 });
            await db.SaveAsync(new ReceiptModel { EntryDate = DateTime.Today, AccountID = 101, Amount = 400 });
            await db.SaveAsync(new PaymentModel { EntryDate = DateTime.Today, AccountID = 103, Amount = 250 });
            await db.SaveAsync(new CrateReceiptModel { EntryDate = DateTime.Today, AccountID = 101, CrateQty = 6, Entry = "Isu" });
        });
        var uploads = Path.Combine(AppHost.Servers.StateDir, "uploads", AppHost.Licence);
        var before = Directory.Exists(uploads) ? Directory.GetFiles(uploads) : [];

        screen.Tap("Send to PC");
        Assert.Contains("Data uploaded successfully", screen.Render());
        screen.Answer("OK");

        // Each upload is keyed by the part of its file name before the first underscore.
        // ToDictionary throws on a repeated key, so exactly one file per kind is expected.
        var sent = Directory.GetFiles(uploads).Except(before).ToDictionary(f => Path.GetFileName(f).Split('_')[0], File.ReadAllText);
        Assert.Equal(new[] { "cratereceipts", "payment", "receipt", "sales" }, sent.Keys.Order());
        // Amounts are written as JSON numbers with a decimal part, for example 2100.0.
        Assert.Contains("\"NetAmount\":2100.0", sent["sales"]);
        Assert.Contains("\"Amount\":400.0", sent["receipt"]);
        Assert.Contains("\"Amount\":250.0", sent["payment"]);
        Assert.Contains("\"CrateQty\":6.0", sent["cratereceipts"]);
        // Once the upload succeeds, every uploaded table is emptied.
        Assert.Empty(AppHost.All<SaleModel>());
        Assert.Empty(AppHost.All<ReceiptModel>());
        Assert.Empty(AppHost.All<PaymentModel>());
        Assert.Empty(AppHost.All<CrateReceiptModel>());
    }
}
