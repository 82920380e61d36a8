/*
 * Covers the sale entry page. It checks the amount from quantity, rate and unit, the expenses from
 * the item's percentages and per-nug charges, and the validation alerts. It also checks that a
 * saved sale, its single ledger debit and the customer's stored closing balance stay in step
 * through edits and deletes. StartWith seeds two customers and the given items, and NewSale fills
 * the form through the dropdowns. ReportTests reuses both helpers along with Text and Closing.
 */
using Device;
using solver.mandi.shared.Models;
using static solver.mandi.Tests.AppHost;

namespace solver.mandi.Tests;

public class SaleTests
{
    // The shell behind the licence with two customers and the given items.
    internal static TextScreen StartWith(params ItemModel[] items) =>
        AppHost.StartActivated(seed: async db =>
        {
            // No AccountID is set here, so tests find these accounts by name, as Closing does.
            await db.SaveAsync(new AccountModel { AccountName = "Ram Lal", City = "Delhi", Phone = "9000000001" });
            await db.SaveAsync(new AccountModel { AccountName = "Shyam Traders", City = "Sonipat" });
            foreach (var item in items)
                await db.SaveAsync(item);
        });

    // Entries → New Sale, the customer and item picked from their dropdowns, the quantities typed.
    internal static TextScreen NewSale(TextScreen screen, string customer, string item, string nug = "", string kg = "", string rate = "", string per = "Nug")
    {
        screen.Tab("Entries");
        screen.Tap("New Sale");
        // Typing three letters brings up the suggestions, and tapping the full name picks one. The
        // form is filled in order: customer, item, unit, then nug, kg and rate.
        screen.Type("accountEntry", customer[..3]);
        screen.Tap(customer);
        screen.Type("itemEntry", item[..3]);
        screen.Tap(item);
        screen.Pick("perPicker", per);
        screen.Type("nugEntry", nug);
        screen.Type("kgEntry", kg);
        screen.Type("rateEntry", rate);
        return screen;
    }

    // Find answers from the screen as last drawn: draw it first.
    internal static string Text(TextScreen screen, string name) => View<Label>(screen, name).Text;

    /// <summary>
    /// A null stored closing reads as 0, so a customer with no entries counts as zero.
    /// </summary>
    internal static double Closing(string customer) =>
        AppHost.All<AccountModel>().Single(a => a.AccountName == customer).ledgerclosingbalance ?? 0;

    [Fact] // job 13: sale entry
    public void Sale_of_10_nug_at_200_with_5pc_commission_is_saved_edited_from_the_ledger_and_deleted()
    {
        var screen = NewSale(StartWith(new ItemModel { ItemName = "Tomato", Commission = 5 }), "Ram Lal", "Tomato", nug: "10", rate: "200");
        // Worked example: 10 × 200 = 2000. The 5 % commission of 100 is the only expense, so the
        // net is 2100.
        Assert.Equal(("₹2,000.00", "₹100.00", "₹2,100.00"), (Text(screen, "amountLabel"), Text(screen, "expLabel"), Text(screen, "netLabel")));
        screen.Tap("Save");
        Assert.Contains("Sale saved.", screen.Render());
        screen.Answer("OK");

        var sale = Assert.Single(AppHost.All<SaleModel>());
        Assert.Equal(("Ram Lal", "Tomato", 10.0, 200.0, "Nug", 100.0, 2100.0), (sale.AccountName, sale.ItemName, sale.Nug, sale.Price, sale.Per, sale.Exp, sale.NetAmount));
        var ledger = Assert.Single(AppHost.All<CustomerLedgerModel>());
        // There is one ledger row: a debit of the net "2100.00", a credit of "0.00", the sale's Id
        // as MainID, and the same account.
        Assert.Equal(("Sale", "2100.00", "0.00", sale.Id, sale.AccountID), (ledger.particulars, ledger.dr, ledger.cr, ledger.MainID, ledger.AccountID));
        Assert.Equal(2100, Closing("Ram Lal"));

        // Reports → Customer Ledger → Edit: the sale moves to another customer at another rate.
        screen.Tab("Reports");
        screen.Tap("Customer Ledger");
        screen.Type("accountEntry", "Ram");
        screen.Tap("Ram Lal");
        screen.Tap("Load Transactions");
        screen.Tap("#1 Edit");
        // The ledger row's Edit opens the sale page with the saved values filled in.
        Assert.Equal(("10", "200", "Tomato"), (View<Entry>(screen, "nugEntry").Text, View<Entry>(screen, "rateEntry").Text, View<Entry>(screen, "itemEntry").Text));
        screen.Type("accountEntry", "Shy");
        screen.Tap("Shyam Traders");
        screen.Type("rateEntry", "250");
        screen.Tap("Save");
        Assert.Contains("Sale updated.", screen.Render());
        screen.Answer("OK");

        sale = Assert.Single(AppHost.All<SaleModel>());
        // Worked example: 10 × 250 = 2500; 5 % of that is 125; the net is 2625.
        Assert.Equal(("Shyam Traders", 250.0, 2625.0), (sale.AccountName, sale.Price, sale.NetAmount));
        ledger = Assert.Single(AppHost.All<CustomerLedgerModel>());
        Assert.Equal(("2625.00", sale.AccountID), (ledger.dr, ledger.AccountID));
        // The ledger row and the balance move with the customer: the first customer drops to 0 and
        // the second gains 2625.
        Assert.Equal((0.0, 2625.0), (Closing("Ram Lal"), Closing("Shyam Traders")));

        // Edit again, then Delete Entry: the sale and its ledger row go.
        screen.Back();
        screen.Tap("#1 Edit");
        screen.Tap("Delete Entry");
        screen.Answer("Delete");
        Assert.Contains("Sale entry deleted.", screen.Render());
        screen.Answer("OK");
        // After the confirmation and the alert, the app returns to the customer ledger page.
        Assert.Equal("CustomerLedger", screen.Page!.GetType().Name);
        Assert.Empty(AppHost.All<SaleModel>());
        Assert.Empty(AppHost.All<CustomerLedgerModel>());
        Assert.Equal(0, Closing("Shyam Traders"));
    }

    [Fact]
    public void Sale_amount_follows_each_per_unit_and_a_kg_unit_needs_kg()
    {
        var screen = NewSale(StartWith(new ItemModel { ItemName = "Potato" }), "Ram Lal", "Potato", nug: "7", kg: "200", rate: "30");
        // Worked example with nug 7, kg 200 and rate 30. Nug is 7 × 30 and Kg is 200 × 30. 5 Kg is
        // 200 / 5 = 40 units × 30 = 1200, 10 Kg is 20 × 30, 20 Kg is 10 × 30, 40 Kg is 5 × 30, and
        // Qntl is 2 × 30 = 60. Potato has no charges, so the net equals the amount.
        var amounts = new Dictionary<string, string>
        {
            ["Nug"] = "₹210.00", ["Kg"] = "₹6,000.00", ["5 Kg"] = "₹1,200.00", ["10 Kg"] = "₹600.00",
            ["20 Kg"] = "₹300.00", ["40 Kg"] = "₹150.00", ["Qntl"] = "₹60.00",
        };
        foreach (var (per, amount) in amounts)
        {
            screen.Pick("perPicker", per);
            // The unit is part of the tuple so that a failed assertion names the unit.
            Assert.Equal((per, amount, amount), (per, Text(screen, "amountLabel"), Text(screen, "netLabel")));
        }

        // With Kg empty and the Qntl unit still picked, the save is refused and nothing is stored.
        screen.Type("kgEntry", "");
        screen.Tap("Save");
        Assert.Contains("Please enter Kg.", screen.Render());
        screen.Answer("OK");
        Assert.Empty(AppHost.All<SaleModel>());

        screen.Type("kgEntry", "200");
        screen.Tap("Save");
        screen.Answer("OK");
        var sale = Assert.Single(AppHost.All<SaleModel>());
        // The stored sale keeps the unit, the Kg and a net of 2 quintals × 30 = 60.
        Assert.Equal(("Qntl", 200.0, 60.0), (sale.Per, sale.Kg, sale.NetAmount));
    }

    [Fact]
    public void Sale_expenses_are_the_items_percents_of_the_amount_and_its_charges_per_nug()
    {
        var screen = StartWith(new ItemModel { ItemName = "Onion", Commission = 5, MarketFees = 1, RDF = 0.5, Bardana = 2, Laga = 3 });
        screen.Tab("Entries");
        screen.Tap("New Sale");
        // Saving an empty form gives the alert before anything else is checked.
        screen.Tap("Save");
        Assert.Contains("Please select a customer and an item.", screen.Render());
        screen.Answer("OK");

        // 500 Kg at 10 per Kg = 5000; 10 nug carry the Bardana and Laga.
        NewSale(screen, "Ram Lal", "Onion", nug: "10", kg: "500", rate: "10", per: "Kg");
        // Worked example: 5 % of 5000 is 250, 1 % is 50 and 0.5 % is 25. Bardana is 2 × 10 nug =
        // 20 and Laga is 3 × 10 = 30. The expenses total 375, so the net is 5375.
        Assert.Equal(
            new[] { "Commission (5%): ₹250.00", "Market Fees (1%): ₹50.00", "RDF (0.5%): ₹25.00", "Bardana (₹2/nug): ₹20.00", "Laga (₹3/nug): ₹30.00" },
            new[] { "commissionlabel", "marketfeeslabel", "rdflabel", "bardanalabel", "lagalabel" }.Select(n => Text(screen, n)));
        Assert.Equal(("₹5,000.00", "₹375.00", "₹5,375.00"), (Text(screen, "amountLabel"), Text(screen, "expLabel"), Text(screen, "netLabel")));

        screen.Tap("Save");
        screen.Answer("OK");
        var sale = Assert.Single(AppHost.All<SaleModel>());
        Assert.Equal((250.0, 50.0, 25.0, 20.0, 30.0, 375.0, 5375.0),
            (sale.Commission, sale.MarketFees, sale.RDF, sale.BardanaPerNug, sale.LagaPerNug, sale.Exp, sale.NetAmount));
        Assert.Equal("5375.00", Assert.Single(AppHost.All<CustomerLedgerModel>()).dr);
        // Both the ledger debit and the stored closing carry the net of 5375.
        Assert.Equal(5375, Closing("Ram Lal"));
    }
}
