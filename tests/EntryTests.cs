/*
 * Drives the receipt, payment and crate entry pages, and checks the stored entry, its
 * customer-ledger row and the account's closing balance after each save, edit and delete. Ramesh
 * seeds one account and one crate marka that most tests start from. Choose and Save fill in the
 * receipt and payment forms. CrateEntry runs the same save, edit and delete sequence for crate
 * issue and crate receipt, differing only in the sign by which the crate balance moves.
 */
using Device;
using solver.mandi.shared.Models;
using solver.mandi.shared.Services;

namespace solver.mandi.Tests;

public class EntryTests
{
    // One customer (1000 Dr, 5 crates Lene) and one crate marka.
    static async Task Ramesh(DatabaseServices db)
    {
        // No AccountID is set here, and later asserts expect this account to have ID 1. Likewise,
        // the marka is expected to have CrateTypeID 1.
        await db.SaveAsync(new AccountModel { AccountName = "Ramesh", ledgerbalance = 1000, cratebalance = 5 });
        await db.SaveAsync(new CrateTypeModel { CrateTypeName = "Red" });
    }

    /// <summary>
    /// Returns NaN when the closing balance is null, so a numeric assert fails with a message
    /// instead of throwing. Single throws if the name is missing or repeated.
    /// </summary>
    static double Closing(string name) => AppHost.All<AccountModel>().Single(a => a.AccountName == name).ledgerclosingbalance ?? double.NaN;

    // Receipt and payment pages: the customer typed and picked from the dropdown.
    static void Choose(TextScreen screen, string name)
    {
        screen.Type("accountEntry", name);
        // Taps the first row of the dropdown shown after typing.
        screen.Tap("#1");
    }

    // Receipt and payment pages: amount and remarks typed, saved, the alert's text returned and answered.
    static string Save(TextScreen screen, string button, string amount, string remarks = "")
    {
        screen.Type("amountEntry", amount);
        screen.Type("narrationEditor", remarks);
        screen.Tap(button);
        // The alert's text is taken before Answer closes it. Render returns the whole screen,
        // alert included.
        var alert = screen.Render();
        screen.Answer("OK");
        return alert;
    }

    [Fact] // job 14: receipt entry
    public void Receipt_is_saved_edited_and_deleted_with_its_ledger_row_and_closing_balance()
    {
        var screen = AppHost.StartActivated(seed: Ramesh);
        screen.Tab("Entries");
        screen.Tap("New Receipt");
        Choose(screen, "Ramesh");
        Assert.Contains("\"1,000.00 Dr.\"", screen.Render());
        // "3OO" is typed with letters in place of zeros, so the save is refused and no receipt is
        // stored.
        Assert.Contains("alert \"Error\": Amount must be numeric.", Save(screen, "Save Receipt", "3OO"));
        Assert.Empty(AppHost.All<ReceiptModel>());

        Assert.Contains("Receipt saved.", Save(screen, "Save Receipt", "300", "cash"));
        var receipt = Assert.Single(AppHost.All<ReceiptModel>());
        Assert.Equal((1, "Ramesh", 300.0, "cash"), (receipt.AccountID, receipt.AccountName, receipt.Amount, receipt.ShortNarration));
        var ledger = Assert.Single(AppHost.All<CustomerLedgerModel>());
        // One ledger row holds the receipt on the Cr side as text. Its MainID points back to the
        // receipt's Id.
        Assert.Equal(("Receipt", "0.00", "300.00", receipt.Id, 1), (ledger.particulars, ledger.dr, ledger.cr, ledger.MainID, ledger.AccountID));
        // 1000 Dr − 300 receipt = 700.
        Assert.Equal(700, Closing("Ramesh"));

        screen.Back();
        screen.Tab("Reports");
        screen.Tap("Receipt Book");
        screen.Tap("#1 Edit");
        Assert.Equal("300.00", AppHost.View<InputView>(screen, "amountEntry").Text);
        // Updating rewrites both the receipt and its single ledger row. The closing balance
        // becomes 1000 − 450 = 550, not 1000 − 300 − 450.
        Assert.Contains("Receipt updated.", Save(screen, "Save Receipt", "450"));
        Assert.Equal(450, Assert.Single(AppHost.All<ReceiptModel>()).Amount);
        Assert.Equal("450.00", Assert.Single(AppHost.All<CustomerLedgerModel>()).cr);
        Assert.Equal(550, Closing("Ramesh"));
        // After an update the form is cleared for a new entry, so the customer has to be chosen
        // again.
        Choose(screen, "Ramesh");   // the form after an update takes a new receipt
        Assert.Contains("Receipt saved.", Save(screen, "Save Receipt", "100"));
        Assert.Equal([450.0, 100.0], AppHost.All<ReceiptModel>().Select(r => r.Amount));

        screen.Back();
        // #1 is the 450 receipt. Deleting it asks for confirmation and then shows an OK alert,
        // after which the page returns to the receipt book. The closing balance is left at 1000 −
        // 100 = 900.
        screen.Tap("#1 Edit");
        screen.Tap("Delete Entry");
        Assert.Contains("Delete this receipt entry?", screen.Render());
        screen.Answer("Delete");
        screen.Answer("OK");
        Assert.Equal("RecPage", screen.Page!.GetType().Name);
        Assert.Equal([100.0], AppHost.All<ReceiptModel>().Select(r => r.Amount));
        Assert.Equal("100.00", Assert.Single(AppHost.All<CustomerLedgerModel>()).cr);
        Assert.Equal(900, Closing("Ramesh"));
    }

    [Fact] // job 15: payment entry
    public void Payments_are_saved_one_after_another_edited_and_deleted_on_the_Dr_side()
    {
        var screen = AppHost.StartActivated(seed: Ramesh);
        screen.Tab("Entries");
        screen.Tap("New Payment");
        Choose(screen, "Ramesh");
        // Two payments in a row each add to the Dr side: 1000 + 200 + 50 = 1250.
        Assert.Contains("Payment saved.", Save(screen, "Save Payment", "200", "advance"));
        Choose(screen, "Ramesh");
        Assert.Contains("Payment saved.", Save(screen, "Save Payment", "50", "freight"));
        Assert.Equal([200.0, 50.0], AppHost.All<PaymentModel>().Select(p => p.Amount));
        Assert.Equal([("Payment", "200.00", "0.00"), ("Payment", "50.00", "0.00")],
            AppHost.All<CustomerLedgerModel>().Select(l => (l.particulars, l.dr, l.cr)));
        Assert.Equal(1250, Closing("Ramesh"));

        screen.Back();
        screen.Tab("Reports");
        screen.Tap("Payment Book");
        // Searching the remarks narrows the book to the 50 freight payment, so #1 is that entry.
        // Editing it to 80 gives 1000 + 200 + 80 = 1280.
        screen.Type("searchBar", "freight");
        screen.Tap("#1 Edit");
        Assert.Contains("Payment updated.", Save(screen, "Save Payment", "80", "freight"));
        Assert.Equal(1280, Closing("Ramesh"));
        Choose(screen, "Ramesh");
        Assert.Contains("Payment saved.", Save(screen, "Save Payment", "30"));
        Assert.Equal([200.0, 80.0, 30.0], AppHost.All<PaymentModel>().Select(p => p.Amount));

        screen.Back();
        // The later asserts show that the deleted row is the 80 payment. That leaves 1000 + 200 +
        // 30 = 1230.
        screen.Tap("#1 Edit");
        screen.Tap("Delete Entry");
        screen.Answer("Delete");
        screen.Answer("OK");
        Assert.Equal([200.0, 30.0], AppHost.All<PaymentModel>().Select(p => p.Amount));
        Assert.Equal(["200.00", "30.00"], AppHost.All<CustomerLedgerModel>().Select(l => l.dr));
        Assert.Equal(1230, Closing("Ramesh"));
    }

    [Fact] // customers made in the app: own AccountIDs, ledgers and balances; a receipt lowers a Dr balance, raises a Cr one
    public void Two_customers_made_in_the_app_keep_separate_ledgers_and_balances()
    {
        var screen = AppHost.StartActivated();
        // Both customers get their opening balance from the Add Customer form: 500 Dr for Ramesh
        // and 200 Cr for Suresh, which is stored as negative.
        MastersTests.AddCustomer(screen, "Ramesh", "500", "Dr");
        screen.Answer("OK");
        MastersTests.AddCustomer(screen, "Suresh", "200", "Cr");
        screen.Answer("OK");
        screen.Tab("Entries");
        screen.Tap("New Receipt");
        // A receipt of 100 for each customer lowers Ramesh's Dr balance to 400 and raises Suresh's
        // Cr balance to -300.
        foreach (var name in new[] { "Ramesh", "Suresh" })
        {
            Choose(screen, name);
            Save(screen, "Save Receipt", "100");
        }

        Assert.Equal([(1, "Ramesh", 400.0), (2, "Suresh", -300.0)],
            AppHost.All<AccountModel>().Select(a => (a.AccountID, a.AccountName, a.ledgerclosingbalance ?? double.NaN)));
        Assert.Equal([(1, "Ramesh"), (2, "Suresh")], AppHost.All<CustomerLedgerModel>().Select(l => (l.AccountID, l.AccountName)));
        screen.Tab("Masters");
        screen.Tap("Customer List");
        var list = screen.Render();
        // The list shows the absolute amount, followed by Dr. or Cr. according to the sign.
        Assert.Contains("#1  \"Ramesh\"  \"₹400.00\"  \"Dr.\"", list);
        Assert.Contains("#2  \"Suresh\"  \"₹300.00\"  \"Cr.\"", list);

        // a receipt, then a payment, moved to the other customer: each balance is as if it was made there
        screen.Tab("Entries");
        screen.Tab("Entries");
        screen.Tap("New Payment");
        Choose(screen, "Ramesh");
        // Paying Ramesh 100 takes his balance back up to 500.
        Save(screen, "Save Payment", "100");
        // Moving Ramesh's receipt to Suresh removes it from Ramesh (500 + 100 = 600) and adds it
        // to Suresh (-300 − 100 = -400). Moving the payment next gives 600 − 100 = 500 and -400 +
        // 100 = -300.
        foreach (var (book, button, ramesh, suresh) in new[] { ("Receipt Book", "Save Receipt", 600.0, -400.0), ("Payment Book", "Save Payment", 500, -300) })
        {
            screen.Tab("Reports");
            screen.Tab("Reports");
            screen.Tap(book);
            // The search makes sure #1 is Ramesh's entry, whichever order the book lists them in.
            screen.Type("searchBar", "Ramesh");
            screen.Tap("#1 Edit");
            Choose(screen, "Suresh");
            Save(screen, button, "100");
            Assert.Equal((ramesh, suresh), (Closing("Ramesh"), Closing("Suresh")));
        }
    }

    /// <summary>
    /// Single expects exactly one account, as Ramesh seeds. A null balance becomes NaN.
    /// </summary>
    static double Crates() => AppHost.All<AccountModel>().Single().cratebalance ?? double.NaN;

    // Crate issue and receipt pages: the account picked from the popup list, marka Red, the quantity typed.
    static void FillCrateEntry(TextScreen screen, string qty)
    {
        // Tapping BoxView opens the account popup. There "ram" narrows the list, and #1 picks the
        // first row.
        screen.Tap("BoxView");
        screen.Type("accountSearchBar", "ram");
        screen.Tap("#1");
        screen.Pick("crateTypePicker", "Red");
        screen.Type("CrateQtyEntry", qty);
    }

    // A crate entry page from Entries: saved, edited and deleted through its register; the account's
    // crate balance (opening 5) moves by sign × quantity and back.
    static void CrateEntry(string open, string save, string saved, string register, string entry, int sign)
    {
        // sign is +1 for an issue and -1 for a receipt, so the opening 5 crates become 15 or -5
        // after 10 are entered.
        var screen = AppHost.StartActivated(seed: Ramesh);
        screen.Tab("Entries");
        screen.Tap(open);
        FillCrateEntry(screen, "10");
        screen.Tap(save);
        Assert.Contains(saved, screen.Render());
        screen.Answer("OK");
        // A plain save returns to the Entries page.
        Assert.Equal("EntriesPage", screen.Page!.GetType().Name);
        var row = Assert.Single(AppHost.All<CrateReceiptModel>());
        // CrateBalance holds the signed quantity of this one entry, and CrateTypeID is compared as
        // a double.
        Assert.Equal((entry, 1, 1.0, "Red", 10.0, sign * 10.0), (row.Entry, row.AccountID, row.CrateTypeID, row.CrateTypeName, row.CrateQty, row.CrateBalance));
        Assert.Equal(5 + sign * 10, Crates());

        screen.Tab("Reports");
        screen.Tap(register);
        screen.Tap("#1 Edit");
        Assert.Equal("Ramesh", AppHost.View<InputView>(screen, "accountEntry").Text);
        screen.Type("CrateQtyEntry", "4");
        screen.Tap(save);
        screen.Answer("OK");
        // Editing replaces the quantity rather than adding to it, giving 5 ± 4 and not 5 ± 14.
        Assert.Equal(sign * 4.0, Assert.Single(AppHost.All<CrateReceiptModel>()).CrateBalance);
        Assert.Equal(5 + sign * 4, Crates());

        // After the edit is saved, the register is showing again, so its first row can be tapped
        // directly.
        screen.Tap("#1 Edit");
        screen.Tap("Delete Entry");
        screen.Answer("Delete");
        screen.Answer("OK");
        Assert.Empty(AppHost.All<CrateReceiptModel>());
        Assert.Equal(5, Crates());
    }

    [Fact] // job 16: crate issue
    public void Crate_issue_raises_the_crate_balance_and_edit_and_delete_keep_it() =>
        CrateEntry("Issue Crate", "Save Issue Entry", "Crate Issue saved successfully.", "Crate Issue Register", "Isu", +1);

    [Fact] // job 17: crate receipt
    public void Crate_receipt_lowers_the_crate_balance_and_edit_and_delete_keep_it() =>
        CrateEntry("Receive Crate", "Save Receipt", "Crate Receipt saved successfully.", "Crate Receipt Register", "Rec", -1);

    [Fact] // after Save and Print the crate pages stay open, cleared for the next entry, which is a new one
    public void Crate_entries_made_one_after_another_with_Save_and_Print_each_stay()
    {
        // With Save and Print the page stays open after each entry. Each later entry is stored as
        // a new row instead of overwriting the earlier one.
        var screen = AppHost.StartActivated(seed: Ramesh);
        screen.Tab("Entries");
        foreach (var open in new[] { "Issue Crate", "Receive Crate" })
        {
            screen.Tap(open);
            foreach (var qty in new[] { "10", "3" })
            {
                FillCrateEntry(screen, qty);
                screen.Tap("Save and Print");
                screen.Answer("OK");
            }
            screen.Back();
        }
        Assert.Equal([("Isu", 10.0), ("Isu", 3.0), ("Rec", 10.0), ("Rec", 3.0)], AppHost.All<CrateReceiptModel>().Select(r => (r.Entry, r.CrateQty)));
        // Crates issued (10 + 3) and received (10 + 3) cancel out, leaving the opening 5.
        Assert.Equal(5, Crates());
    }
}
