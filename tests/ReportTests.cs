/*
 * Exercises the report screens, PDF printing and the save-and-print path. Every test starts from
 * three accounts, one with positive opening ledger and crate balances, one with negative ones and
 * one with neither. It then seeds sales, receipts, payments or crate entries with the ledger rows
 * the app keeps beside them. Tests open a report from the Reports tab, set ranges, search, and
 * check rows, totals and the stored account balances after edits and deletes. Every date is an
 * offset from today's midnight, so ranges and their boundaries hold on any day the tests run.
 */
using Device;
using Handset;
using solver.mandi.shared.Models;
using solver.mandi.shared.Services;
using static solver.mandi.Tests.SaleTests;
using static solver.mandi.Tests.AppHost;

namespace solver.mandi.Tests;

public class ReportTests
{
    /// <summary>
    /// Today at midnight. Entries at T.AddHours(n) fall later on the same day, which the range
    /// tests use to show that the last day of a range is included whole.
    /// </summary>
    static readonly DateTime T = DateTime.Today;

    // Ram Lal (1): opening 1000 Dr, 20 crates Lene; Shyam Traders (2): opening 300 Cr, 5 crates Dene; Mohan (3): nothing.
    static TextScreen Start(Func<DatabaseServices, Task> seed) =>
        AppHost.StartActivated(seed: async db =>
        {
            // The reports show a positive ledger balance as Dr. and a negative one as Cr. Positive
            // crates show as Lene and negative ones as Dene. Account 3 has neither, so the crate
            // balance list leaves it out.
            await db.SaveAsync(new AccountModel { AccountID = 1, AccountName = "Ram Lal", City = "Delhi", ledgerbalance = 1000, cratebalance = 20 });
            await db.SaveAsync(new AccountModel { AccountID = 2, AccountName = "Shyam Traders", City = "Sonipat", ledgerbalance = -300, cratebalance = -5 });
            await db.SaveAsync(new AccountModel { AccountID = 3, AccountName = "Mohan" });
            // The test's own seed runs after the accounts exist, so its entries can use ids 1 to
            // 3.
            await seed(db);
        });

    /// <summary>
    /// Index 0 is a placeholder, so ids 1 to 3 index directly; any other id throws.
    /// </summary>
    static string Name(int account) => new[] { "", "Ram Lal", "Shyam Traders", "Mohan" }[account];

    // A sale (10 % of its amount as commission) and its ledger row, as the sale page saves them.
    static async Task Sale(DatabaseServices db, int account, DateTime date, double nug, double amount)
    {
        // Worked example: 5 nug for 500 gives Kg 100, Price 100, Commission 50, Exp 50 and a net
        // of 550. The ledger debit carries the net 550, which is the figure the ledger reports
        // add.
        var sale = new SaleModel
        {
            EntryDate = date, AccountID = account, AccountName = Name(account), ItemName = "Tomato", Nug = nug, Kg = nug * 20,
            Price = amount / nug, Per = "Nug", Commission = amount / 10, Exp = amount / 10, NetAmount = amount * 1.1,
        };
        await db.SaveAsync(sale);
        // MainID ties the ledger row to the sale's Id as read after the save. The sale register
        // test checks that deleting the sale removes this row too.
        await Ledger(db, account, date, "Sale", sale.NetAmount, 0, sale.Id);
    }

    static async Task Receipt(DatabaseServices db, int account, DateTime date, double amount)
    {
        var receipt = new ReceiptModel { EntryDate = date, AccountID = account, AccountName = Name(account), Amount = amount };
        await db.SaveAsync(receipt);
        // A receipt credits the account: debit 0, credit equal to the amount.
        await Ledger(db, account, date, "Receipt", 0, amount, receipt.Id);
    }

    /// <summary>
    /// Amounts are stored as two-decimal strings, like the app's own rows ("2100.00" in the sale
    /// tests), so text checks such as cr == "200.00" match.
    /// </summary>
    static Task Ledger(DatabaseServices db, int account, DateTime date, string particulars, double dr, double cr, int mainId) =>
        db.SaveAsync(new CustomerLedgerModel
        {
            EntryDate = date, AccountID = account, AccountName = Name(account), particulars = particulars,
            dr = dr.ToString("0.00"), cr = cr.ToString("0.00"), MainID = mainId,
        });

    /// <summary>
    /// CrateBalance is +qty for an issue ("Isu") and −qty for a receipt ("Rec"). The crate type is
    /// always 1, "Blue".
    /// </summary>
    static Task Crates(DatabaseServices db, int account, DateTime date, string entry, double qty, string remarks) =>
        db.SaveAsync(new CrateReceiptModel
        {
            EntryDate = date, AccountID = account, AccountName = Name(account), CrateTypeID = 1, CrateTypeName = "Blue",
            CrateQty = qty, CrateRemarks = remarks, Entry = entry, CrateBalance = entry == "Isu" ? qty : -qty,
        });

    // The rows of the lists on the screen, one line each.
    static List<string> Rows(TextScreen screen) =>
        screen.Render().Split('\n').Where(l => l.TrimStart().StartsWith('#')).ToList();

    // Reports → a report's View button.
    static TextScreen Report(TextScreen screen, string report)
    {
        // Going through the Reports tab each time lets a test open several reports in turn from
        // whatever page it is on.
        screen.Tab("Reports");
        screen.Tap(report);
        return screen;
    }

    static void Pick(TextScreen screen, string customer)
    {
        // Typing the first three letters brings up the suggestions, and tapping the full name
        // chooses one. Names need at least three characters, or the range throws.
        screen.Type("accountEntry", customer[..3]);
        screen.Tap(customer);
    }

    [Fact] // job 18: customer ledger
    public void Customer_ledger_shows_opening_totals_and_closing_for_the_range_and_deletes_a_row()
    {
        var screen = Report(Start(async db =>
        {
            await Sale(db, 1, T.AddDays(-40), 5, 500);      // before the range: into the opening
            await Receipt(db, 1, T.AddDays(-30), 200);      // on the first day
            await Sale(db, 1, T.AddDays(-1).AddHours(10), 3, 300);   // on the last day, at 10:00
            await Receipt(db, 1, T, 100);                   // after the range
            await Sale(db, 2, T.AddDays(-5), 9, 900);       // another customer
        }), "Customer Ledger");
        Pick(screen, "Ram Lal");
        screen.SetDate("fromDatePicker", T.AddDays(-30));
        screen.SetDate("toDatePicker", T.AddDays(-1));
        screen.Tap("Load Transactions");

        // The range −30 to −1 takes in the receipt on its first day and the 10:00 sale on its last
        // day: two rows.
        Assert.Equal(2, Rows(screen).Count);
        // Worked example: the opening is 1000 + 550 (the sale 40 days back) = 1550 Dr. Debits are
        // 330 and credits 200, so the closing is 1550 + 330 − 200 = 1680 Dr. Today's receipt falls
        // after the range and is left out.
        Assert.Equal(("1,550.00 Dr.", "₹330.00", "₹200.00", "1,680.00 Dr."),
            (Text(screen, "openingBalanceLabel"), Text(screen, "drTotalLabel"), Text(screen, "crTotalLabel"), Text(screen, "closingBalanceLabel")));

        // Row 1 is the earlier receipt. Its Edit opens the receipt page with its amount.
        screen.Tap("#1 Edit");
        Assert.Equal(("ReceiptPage", "200.00"), (screen.Page!.GetType().Name, View<Entry>(screen, "amountEntry").Text));
        screen.Back();

        screen.Tap("#1 Delete");
        screen.Answer("Delete");
        // The delete removes the receipt and its ledger credit together.
        Assert.DoesNotContain(AppHost.All<ReceiptModel>(), r => r.Amount == 200);
        Assert.DoesNotContain(AppHost.All<CustomerLedgerModel>(), l => l.cr == "200.00");
        // Without the 200 credit the closing is 1550 + 330 = 1880 Dr.
        Assert.Equal(("₹0.00", "1,880.00 Dr."), (Text(screen, "crTotalLabel"), Text(screen, "closingBalanceLabel")));
        // The stored closing covers every entry whatever the range, including today's receipt of
        // 100: 1000 + 550 + 330 − 100 = 1780.
        Assert.Equal(1000 + 550 + 330 - 100, Closing("Ram Lal"));
    }

    [Fact] // job 19: outstanding
    public void Outstanding_shows_each_customers_closing_balance_and_opens_its_ledger()
    {
        var screen = Report(Start(async db =>
        {
            await Sale(db, 1, T.AddDays(-3), 2, 250);
            await Receipt(db, 1, T, 400);
        }), "Outstanding");
        var rows = Rows(screen);
        Assert.Equal(3, rows.Count);
        // Worked example: 2 nug for 250 gives a net of 275, and 1000 + 275 − 400 = 875 Dr. Account
        // 2 has no entries and shows its opening 300 as Cr.
        Assert.Contains("\"Ram Lal\"  \"Delhi\"  \"₹875.00\"  \"Dr.\"", rows[1]);
        Assert.Contains("\"Shyam Traders\"  \"Sonipat\"  \"₹300.00\"  \"Cr.\"", rows[2]);

        // The lowercase "shy" matching a capitalised name shows the search ignores case.
        screen.Type("ItemSearchBar", "shy");
        Assert.Single(Rows(screen));
        screen.Tap("#1 View Ledger Details");
        // View Ledger Details opens the customer ledger with that account chosen and loaded. The
        // ledger's closing label has no currency sign.
        Assert.Equal(("Shyam Traders", "300.00 Cr."), (View<Entry>(screen, "accountEntry").Text, Text(screen, "closingBalanceLabel")));
    }

    [Fact] // job 20: sale register
    public void Sale_register_totals_two_sales_in_range_not_one_outside_edits_and_deletes()
    {
        var screen = Report(Start(async db =>
        {
            await Sale(db, 1, T.AddDays(-3), 10, 2000);
            await Sale(db, 2, T.AddDays(-1), 5, 400);
            await Sale(db, 1, T, 7, 700);                   // after the range
        }), "Sale Register");
        screen.SetDate("fromDatePicker", T.AddDays(-3));
        screen.SetDate("toDatePicker", T.AddDays(-1));
        screen.Tap("Load Sales");

        // Today's sale is outside the −3 to −1 range, which leaves two rows.
        Assert.Equal(2, Rows(screen).Count);
        // Worked example: nug 10 + 5 = 15; Kg 200 + 100 = 300; Exp 200 + 40 = 240; net 2200 + 440
        // = 2640.
        Assert.Equal(("15", "300.00", "240.00", "2,640.00"),
            (Text(screen, "totalNugLabel"), Text(screen, "totalWeightLabel"), Text(screen, "totalExpLabel"), Text(screen, "totalNetAmtLabel")));

        // Row 2 is account 2's later sale. Its edit opens the sale page with the customer filled
        // in.
        screen.Tap("#2 ✏️");
        Assert.Equal(("SalePage", "Shyam Traders"), (screen.Page!.GetType().Name, View<Entry>(screen, "accountEntry").Text));
        screen.Back();

        screen.Tap("#2 🗑️");
        screen.Answer("Delete");
        Assert.DoesNotContain(AppHost.All<SaleModel>(), s => s.AccountID == 2);
        Assert.DoesNotContain(AppHost.All<CustomerLedgerModel>(), l => l.AccountID == 2);
        // Deleting the sale also removes its ledger row, and the totals fall back to account 1's
        // single sale: 10 nug and a net of 2200.
        Assert.Equal(("10", "2,200.00"), (Text(screen, "totalNugLabel"), Text(screen, "totalNetAmtLabel")));
    }

    [Fact] // job 21: customer bills
    public void Customer_bills_show_one_customers_sales_in_range_with_totals()
    {
        var screen = Report(Start(async db =>
        {
            await Sale(db, 1, T.AddDays(-3), 10, 2000);
            await Sale(db, 1, T.AddHours(10), 4, 300);      // on the last day, at 10:00
            await Sale(db, 1, T.AddDays(-40), 8, 800);      // before the range
            await Sale(db, 2, T.AddDays(-3), 5, 400);       // another customer
        }), "Customer Bill");
        screen.SetDate("fromDatePicker", T.AddDays(-10));
        screen.SetDate("toDatePicker", T);
        screen.Tap("Load Bills");
        // Loading without a customer gives an alert, and the rows below come only after a customer
        // is picked.
        Assert.Contains("Please select an account before loading data.", screen.Render());
        screen.Answer("OK");

        Pick(screen, "Ram Lal");
        screen.Tap("Load Bills");
        var rows = Rows(screen);
        // Two of account 1's sales fall in −10 to today: the 10:00 sale today is in, while the
        // sale 40 days back and account 2's sale are out.
        Assert.Equal(2, rows.Count);
        Assert.Contains("\"10\"  \"Kg\"  \"200.00\"  \"Exp\"  \"200.00\"  \"Net Amt\"  \"2,200.00\"", rows[0]);
        // Worked example: nug 10 + 4 = 14; Kg 200 + 80 = 280; Exp 200 + 30 = 230; net 2200 + 330 =
        // 2530.
        Assert.Equal(("14", "280.00", "230.00", "2,530.00"),
            (Text(screen, "totalNugLabel"), Text(screen, "totalWeightLabel"), Text(screen, "totalExpLabel"), Text(screen, "totalNetAmtLabel")));
    }

    [Fact] // job 22: receipt book, payment book
    public void Books_filter_by_date_and_text_edit_and_delete()
    {
        var screen = Start(async db =>
        {
            // The same three entries are saved once as receipts and once as payments. Only account
            // 1's pair get ledger rows: a credit of 500 for the receipt and a debit of 500 for the
            // payment.
            foreach (var save in new Func<int, DateTime, double, string, Task>[]
            {
                (a, d, x, n) => db.SaveAsync(new ReceiptModel { AccountID = a, AccountName = Name(a), EntryDate = d, Amount = x, ShortNarration = n }),
                (a, d, x, n) => db.SaveAsync(new PaymentModel { AccountID = a, AccountName = Name(a), EntryDate = d, Amount = x, ShortNarration = n }),
            })
            {
                await save(1, T, 500, "cash");
                await save(2, T.AddDays(-2), 250, "cheque 123");
                await save(3, T.AddDays(-20), 90, "cash");
            }
            await Ledger(db, 1, T, "Receipt", 0, 500, 1);
            await Ledger(db, 1, T, "Payment", 500, 0, 1);
        });
        // Expected closing after each delete. The receipt book removes the 500 credit, leaving
        // 1000 + 500 debit = 1500. The payment book then removes the 500 debit, leaving 1000. The
        // second pass starts from the first pass's result.
        foreach (var (book, editor, closing) in new[] { ("Receipt Book", "ReceiptPage", 1500.0), ("Payment Book", "PaymentPage", 1000) })
        {
            Report(screen, book);
            // A book opens on today only. Moving the from date back five days adds the entry two
            // days back but not the one twenty days back.
            Assert.Contains("\"Ram Lal\"", Assert.Single(Rows(screen)));   // today only
            screen.SetDate("fromDatePicker", T.AddDays(-5));
            Assert.Equal(2, Rows(screen).Count);
            screen.Type("searchBar", "cheque");
            Assert.Contains("\"Shyam Traders\"", Assert.Single(Rows(screen)));
            // The search matches narration ("cheque") as well as account names, whatever their
            // case.
            screen.Type("searchBar", "RAM");
            Assert.Contains("\"Ram Lal\"", Assert.Single(Rows(screen)));

            screen.Tap("#1 Edit");
            Assert.Equal((editor, "500.00"), (screen.Page!.GetType().Name, View<Entry>(screen, "amountEntry").Text));
            screen.Back();

            // The search is cleared but the from date stays at −5, so two rows remain. The closing
            // check below shows that row 1 is account 1's entry.
            screen.Type("searchBar", "");
            screen.Tap("#1 Delete");
            screen.Answer("Delete");
            Assert.Single(Rows(screen));
            Assert.Equal(closing, AppHost.All<AccountModel>()[0].ledgerclosingbalance);   // Ram Lal's, without the deleted entry
        }
        // After both passes no ledger rows remain, and each book keeps only the entries of
        // accounts 2 and 3.
        Assert.Empty(AppHost.All<CustomerLedgerModel>());
        Assert.Equal(new[] { 250.0, 90 }, AppHost.All<ReceiptModel>().Select(r => r.Amount).Order().Reverse());
        Assert.Equal(new[] { 250.0, 90 }, AppHost.All<PaymentModel>().Select(r => r.Amount).Order().Reverse());
    }

    [Fact] // job 23: crate issue list, crate receipt register
    public void Crate_issue_and_receipt_registers_filter_edit_and_delete()
    {
        var screen = Start(async db =>
        {
            // Each account gets one issue and one receipt: account 1's dated today, account 2's
            // two days back.
            foreach (var entry in new[] { "Isu", "Rec" })
            {
                await Crates(db, 1, T, entry, 10, "blue");
                await Crates(db, 2, T.AddDays(-2), entry, 4, "green");
            }
        });
        foreach (var (register, entry, editor, crates) in new[] { ("Crate Issue Register", "Isu", "CrateIssuePage", -9.0), ("Crate Receipt Register", "Rec", "CrateReceiptPage", -5) })
        {
            Report(screen, register);
            // A register opens on today and lists only its own kind of entry.
            Assert.Contains("\"Ram Lal\"", Assert.Single(Rows(screen)));   // today's, of its own kind
            screen.SetDate("fromDatePicker", T.AddDays(-5));
            Assert.Equal(2, Rows(screen).Count);
            // The search matches the remarks. It is not cleared before the delete, so row 1 is
            // account 2's entry and the list ends empty.
            screen.Type("searchBar", "green");
            Assert.Contains("\"Shyam Traders\"", Assert.Single(Rows(screen)));

            screen.Tap("#1 Edit");
            Assert.Equal(editor, screen.Page!.GetType().Name);
            screen.Back();

            screen.Tap("#1 Delete");
            screen.Answer("Delete");
            Assert.Empty(Rows(screen));
            Assert.DoesNotContain(AppHost.All<CrateReceiptModel>(), c => c.Entry == entry && c.AccountID == 2);
            // Worked example: deleting account 2's issue of 4 takes −5 to −9. Deleting its receipt
            // of 4 in the second pass brings −9 back to −5.
            Assert.Equal(crates, AppHost.All<AccountModel>()[1].cratebalance);   // Shyam Traders' -5 less the deleted entry's 4
        }
        // Only account 1's issue and receipt remain.
        Assert.Equal(2, AppHost.All<CrateReceiptModel>().Count);
    }

    [Fact] // job 24: crate ledger
    public void Crate_ledger_shows_opening_issued_received_and_closing()
    {
        // Ram Lal's 20 crates Lene include all his entries: 5 from before, +10 before the range, +8 −3 in it.
        var screen = Report(Start(async db =>
        {
            await Crates(db, 1, T.AddDays(-40), "Isu", 10, "");
            await Crates(db, 1, T.AddDays(-5), "Isu", 8, "");
            await Crates(db, 1, T.AddHours(9), "Rec", 3, "");   // today, the range's last day, at 9:00
        }), "Crate Ledger");
        // The account comes from a picker rather than typed suggestions. The range is left at its
        // default, which must take in day −5 and today but not day −40.
        screen.Pick("accountPicker", "Ram Lal");
        screen.Tap("Load Transactions");
        Assert.Equal(2, Rows(screen).Count);
        // Worked example: the range nets 8 − 3 = 5, so the opening is the closing 20 less 5, which
        // is 15. The opening and closing show two decimals, while the issued and received totals
        // show whole numbers.
        Assert.Equal(("Crates Opening Balance: 15.00 Lene", " + Total Issued. :  8", " - Total Received. :  3", " = Closing Balance: 20.00 Lene"),
            (Text(screen, "openingBalanceLabel"), Text(screen, "drTotalLabel"), Text(screen, "crTotalLabel"), Text(screen, "closingBalanceLabel")));

        screen.Pick("accountPicker", "Shyam Traders");
        screen.Tap("Load Transactions");
        // Account 2 has no entries, so its opening equals its closing, and −5 shows as 5.00 Dene.
        Assert.Equal(("Crates Opening Balance: 5.00 Dene", " = Closing Balance: 5.00 Dene"), (Text(screen, "openingBalanceLabel"), Text(screen, "closingBalanceLabel")));
    }

    [Fact] // job 25: crate balance list
    public void Crate_balance_lists_accounts_with_crates_and_searches()
    {
        var screen = Report(Start(_ => Task.CompletedTask), "Crate Balance");
        var rows = Rows(screen);
        // Only accounts with a crate balance are listed. Both rows carry the "Crates Out" caption
        // whatever the sign.
        Assert.Equal(2, rows.Count);
        Assert.Contains("\"Ram Lal\"  \"Crates Out\"  \"20\"  \"Lene\"", rows[0]);
        Assert.Contains("\"Shyam Traders\"  \"Crates Out\"  \"5\"  \"Dene\"", rows[1]);
        screen.Type("searchBar", "shy");
        Assert.Contains("Shyam Traders", Assert.Single(Rows(screen)));
    }

    [Fact] // job 34: PDF reports
    public void Ledger_register_and_bills_print_a_real_pdf_handed_to_the_launcher()
    {
        // A single sale of 10 nug for 2000 on account 1 gives each report something to print.
        var screen = Start(db => Sale(db, 1, T, 10, 2000));
        foreach (var (report, load, print, file) in new[]
        {
            ("Customer Ledger", "Load Transactions", "Print Ledger", "Ledger.pdf"),
            ("Sale Register", "Load Sales", "Print", "SaleRegister.pdf"),
            ("Customer Bill", "Load Bills", "Print Bills", "Bill.pdf"),
        })
        {
            Report(screen, report);
            // The sale register lists every customer, so it needs no pick.
            if (report != "Sale Register")
                Pick(screen, "Ram Lal");
            screen.Tap(load);
            screen.Tap(print);
            // Each report writes a fixed file name under the data folder's files directory. The
            // second sale register print below is read back from the same path.
            var path = Path.Combine(AppHost.DataFolder, "files", file);
            var pdf = File.ReadAllText(path);
            Assert.StartsWith("%PDF-", pdf);
            Assert.EndsWith("%%EOF", pdf.TrimEnd());
            // The launcher line in Phone.Printed shows the PDF was handed on to be opened.
            Assert.Contains(Phone.Printed, p => p.StartsWith($"[launcher] open file {path} ("));
        }

        // a register that runs over a page: its summary comes after the grid's last row, all of it on the pages
        for (var i = 0; i < 44; i++)
            Sale(AppHost.Database, 2, T, 1, 100).GetAwaiter().GetResult();
        // Before this, 44 more sales for account 2 are saved straight through AppHost.Database
        // after the start. With account 1's sale that makes 45 register rows.
        Report(screen, "Sale Register");
        screen.Tap("Load Sales");
        screen.Tap("Print");
        using var register = UglyToad.PdfPig.PdfDocument.Open(Path.Combine(AppHost.DataFolder, "files", "SaleRegister.pdf"));
        // PdfPig gives each page's height and its words with their positions.
        var pages = register.GetPages().Select(p => (p.Height, Words: p.GetWords().ToList())).ToList();
        Assert.Contains(pages, p => p.Words.Any(w => w.Text == "Desc."));
        foreach (var (height, words) in pages)
        {
            // PDF coordinates run upward from the bottom edge, so bottoms between 0 and the page
            // height put every word on the page.
            Assert.All(words, w => Assert.InRange(w.BoundingBox.Bottom, 0, height));
            // lastRow is the lowest bottom of a "Tomato" row on the page; a page without one
            // defaults to the page height. Requiring every "Desc." top to lie below that keeps the
            // summary under the grid on the same page.
            var lastRow = words.Where(w => w.Text == "Tomato").Select(w => w.BoundingBox.Bottom).DefaultIfEmpty(height).Min();
            Assert.All(words.Where(w => w.Text == "Desc."), d => Assert.True(d.BoundingBox.Top < lastRow));
        }
    }

    [Fact] // job 35: Bluetooth slips
    public void Save_and_print_saves_the_entry_then_the_printer_path_ends_in_the_pages_error()
    {
        // Worked example: 10 × 200 = 2000, and the item has no charges, so the net is 2000.
        var screen = NewSale(StartWith(new ItemModel { ItemName = "Tomato" }), "Ram Lal", "Tomato", nug: "10", rate: "200");
        screen.Tap("Save & Print");
        Assert.Equal(2000, Assert.Single(AppHost.All<SaleModel>()).NetAmount);
        // The sale is stored before printing fails, and the failure arrives as an error alert.
        Assert.Contains("!! alert \"Error\": Printing encountered an unexpected error.", screen.Render());
        screen.Answer("OK");
        // After the alert the form is cleared for the next entry.
        Assert.Equal("", View<Entry>(screen, "nugEntry").Text);

        screen.Tab("Entries");
        // A receipt follows the same order: it is saved first, then the printing error appears.
        screen.Tap("New Receipt");
        Pick(screen, "Ram Lal");
        screen.Type("amountEntry", "500");
        screen.Tap("Save & Print");
        Assert.Equal(500, Assert.Single(AppHost.All<ReceiptModel>()).Amount);
        Assert.Contains("!! alert \"Error\": Printing encountered an unexpected error.", screen.Render());
        screen.Answer("OK");
    }
}
