/*
 * Drives the Masters pages and checks what they store: customers with their openings, the demo
 * company's customer limit, the customer list's search and row buttons, items with their charges,
 * and crate markas. AddCustomer fills in and saves the customer form. EntryTests also uses it, and
 * it leaves the saved alert open so that the caller can read the alert or answer it.
 */
using Device;
using solver.mandi.shared.Models;

namespace solver.mandi.Tests;

public class MastersTests
{
    // Masters → Add Customer, filled in and saved; the saved alert is left open.
    internal static void AddCustomer(TextScreen screen, string name, string balance, string drCr, string crates = "", string leneDene = "Lene")
    {
        screen.Tab("Masters");
        screen.Tap("Add Customer");
        screen.Type("accountNameEntry", name);
        screen.Type("mobileEntry", "9810012345");
        screen.Type("accountsGroupNameEntry", "Sundry Debtors");
        screen.Type("balanceEntry", balance);
        screen.Pick("drCrPicker", drCr);
        screen.Type("crateBalanceEntry", crates);
        screen.Pick("CrateBalPicker", leneDene);
        screen.Tap("Save Customer");
    }

    [Fact] // job 9: customer add/edit
    public void Customer_is_saved_with_its_openings_and_edited_from_the_list()
    {
        var screen = AppHost.StartActivated();
        screen.Tab("Masters");
        screen.Tap("Add Customer");
        // Saving an empty form shows the Missing Info alert and stores nothing.
        screen.Tap("Save Customer");
        Assert.Contains("alert \"Missing Info\": Please fill all required fields.", screen.Render());
        screen.Answer("OK");
        Assert.Empty(AppHost.All<AccountModel>());
        screen.Back();

        // The customer is saved with 1500 Cr and 12 crates Dene.
        AddCustomer(screen, "Ramesh", "1500", "Cr", "12", "Dene");
        Assert.Contains("Customer 'Ramesh' saved successfully!", screen.Render());
        screen.Answer("OK");
        Assert.Equal("MastersPage", screen.Page!.GetType().Name);
        var saved = Assert.Single(AppHost.All<AccountModel>());
        // Cr and Dene are stored as negative numbers. With no entries yet, the closing balance
        // equals the opening balance.
        Assert.Equal((1, "Ramesh", -1500.0, -1500.0, -12.0), (saved.AccountID, saved.AccountName, saved.ledgerbalance, saved.ledgerclosingbalance, saved.cratebalance));

        screen.Tap("Customer List");
        screen.Tap("#1 Edit");
        var form = screen.Render();
        // The edit form turns the stored -1500 back into 1500 with Cr picked, and -12 into Dene.
        Assert.Contains("[entry balanceEntry \"Amount\"] = \"1500\"", form);
        Assert.Contains("[picker drCrPicker \"Dr / Cr\"] = \"Cr\"", form);
        Assert.Contains("[picker CrateBalPicker \"Lene / Dene\"] = \"Dene\"", form);
        screen.Type("balanceEntry", "200");
        screen.Pick("drCrPicker", "Dr");
        screen.Type("crateBalanceEntry", "3");
        screen.Pick("CrateBalPicker", "Lene");
        screen.Tap("Save Customer");
        screen.Answer("OK");
        saved = Assert.Single(AppHost.All<AccountModel>());
        // 200 Dr and 3 Lene are stored as positive numbers, and the closing balance moves with the
        // new opening balance.
        Assert.Equal((1, "Ramesh", 200.0, 200.0, 3.0), (saved.AccountID, saved.AccountName, saved.ledgerbalance, saved.ledgerclosingbalance, saved.cratebalance));
        screen.Tab("Dashboard");
        Assert.Equal("₹200", AppHost.View<Label>(screen, "outstandingAmountLabel").Text);
    }

    [Fact] // a demo company keeps five customers at most
    public void Demo_company_saves_a_fifth_customer_but_not_a_sixth()
    {
        // Start is used rather than StartActivated so that the settings row can carry the DEMO
        // licence. Four customers are already stored.
        var screen = AppHost.Start(async db =>
        {
            await db.SaveAsync(new SettingsModel { LicNo = "DEMO", PartnerCode = "DEMO", CompanyName = "Demo Traders", IsActivated = true, IsStandAlone = true, url = "" });
            for (var i = 1; i <= 4; i++)
                await db.SaveAsync(new AccountModel { AccountName = $"Customer {i}" });
        });

        // A fifth customer is still accepted.
        AddCustomer(screen, "Fifth", "0", "Dr");
        screen.Answer("OK");
        AddCustomer(screen, "Sixth", "0", "Dr");
        // The sixth customer is refused with the demo alert. The app then opens the licence page
        // and stores nothing.
        Assert.Contains("alert \"Demo Period Completed\": Register Your App Now.", screen.Render());
        screen.Answer("OK");
        Assert.Equal("CompanyLicensePage", screen.Page!.GetType().Name);
        Assert.Equal(["Customer 1", "Customer 2", "Customer 3", "Customer 4", "Fifth"], AppHost.All<AccountModel>().Select(a => a.AccountName));
    }

    [Fact] // job 10: customer list
    public void Customer_list_searches_and_opens_edit_ledger_and_sale_on_the_customer()
    {
        // Suresh has a Cr opening of -250 and belongs to Sundry Creditors.
        var screen = AppHost.StartActivated(seed: async db =>
        {
            await db.SaveAsync(new AccountModel { AccountName = "Ramesh", Phone = "98100", area = "Azadpur", ledgerbalance = 1000 });
            await db.SaveAsync(new AccountModel { AccountName = "Suresh", Phone = "98200", area = "Okhla", ledgerbalance = -250, AccountsGroupName = "Sundry Creditors" });
        });
        screen.Tab("Masters");
        screen.Tap("Customer List");
        // A lowercase search still finds the area Okhla. The match is made on area as well as on
        // name.
        screen.Type("CustomerSearchBar", "okhla");
        var list = screen.Render();
        // The negative balance is listed as ₹250.00 Cr.
        Assert.Contains("#1  \"Suresh\"  \"Okhla\"  \"₹250.00\"  \"Cr.\"", list);
        Assert.DoesNotContain("Ramesh", list);

        // Each row button opens its page with the customer's name already filled into the given
        // field. Back returns to the filtered list, so #1 is still Suresh.
        foreach (var (button, page, field) in new[]
        {
            ("Edit", "CustomerPage", "accountNameEntry"), ("View Ledger", "CustomerLedger", "accountEntry"), ("New Sale", "SalePage", "accountEntry"),
        })
        {
            screen.Tap($"#1 {button}");
            Assert.Equal(page, screen.Page!.GetType().Name);
            Assert.Equal("Suresh", AppHost.View<InputView>(screen, field).Text);
            screen.Back();
        }

        // After saving, the list is shown again with the new name and the same area.
        screen.Tap("#1 Edit");   // the list, shown again after a save, shows the customer as saved
        screen.Type("accountNameEntry", "Suresh Kumar");
        screen.Tap("Save Customer");
        screen.Answer("OK");
        Assert.Contains("#1  \"Suresh Kumar\"  \"Okhla\"", screen.Render());
    }

    [Fact] // job 11: items
    public void Item_is_saved_with_its_charges_found_and_edited()
    {
        var screen = AppHost.StartActivated();
        screen.Tab("Masters");
        screen.Tap("Add Item");
        // Both items get the same charges and differ only in their commission.
        foreach (var (name, commission) in new[] { ("Tomato", "5"), ("Potato", "6") })
        {
            screen.Type("ItemNameEntry", name);
            screen.Type("CommissionEntry", commission);
            screen.Type("MarketFeesEntry", "1");
            screen.Type("RDFEntry", "0.5");
            screen.Type("BardanaEntry", "2");
            screen.Type("LabourEntry", "3");
            screen.Tap("Save Item");
            Assert.Contains("Item saved successfully", screen.Render());
            screen.Answer("OK");
        }
        screen.Back();

        screen.Tap("Item List");
        screen.Type("ItemSearchBar", "tom");
        var list = screen.Render();
        Assert.Contains("#1  \"🥬\"  \"Tomato\"  \"Commission: 5%\"", list);
        Assert.DoesNotContain("Potato", list);
        screen.Tap("#1 Edit");
        // The edit form shows the stored commission with two decimals.
        Assert.Equal("5.00", AppHost.View<InputView>(screen, "CommissionEntry").Text);
        screen.Type("CommissionEntry", "7.5");
        screen.Tap("Save Item");
        screen.Answer("OK");

        // The Labour field is stored in Laga, and missing charges read as 0. Tomato's row is
        // updated in place, so two items remain.
        Assert.Equal([("Tomato", 7.5, 1.0, 0.5, 2.0, 3.0), ("Potato", 6.0, 1.0, 0.5, 2.0, 3.0)],
            AppHost.All<ItemModel>().Select(i => (i.ItemName, i.Commission ?? 0, i.MarketFees ?? 0, i.RDF ?? 0, i.Bardana ?? 0, i.Laga ?? 0)));
    }

    [Fact] // job 12: crate types
    public void Crate_marka_is_saved_found_and_edited()
    {
        var screen = AppHost.StartActivated();
        screen.Tab("Masters");
        screen.Tap("Add Crate Type");
        foreach (var name in new[] { "Red", "Blue" })
        {
            screen.Type("CrateTypeNameEntry", name);
            screen.Tap("Save");
            Assert.Contains("Marka saved successfully", screen.Render());
            screen.Answer("OK");
        }
        screen.Back();

        screen.Tap("Crate Types");
        // The crate type list's search bar is also named ItemSearchBar. Tapping its first row,
        // with no Edit button, opens the marka for editing.
        screen.Type("ItemSearchBar", "blu");
        Assert.DoesNotContain("Red", screen.Render());
        screen.Tap("#1");
        Assert.Equal("Blue", AppHost.View<InputView>(screen, "CrateTypeNameEntry").Text);
        screen.Type("CrateTypeNameEntry", "Blue Big");
        screen.Tap("Save");
        screen.Answer("OK");

        // Renaming keeps the marka's ID, so Blue Big is still ID 2.
        Assert.Equal([(1, "Red"), (2, "Blue Big")], AppHost.All<CrateTypeModel>().Select(c => (c.CrateTypeID, c.CrateTypeName)));
    }
}
