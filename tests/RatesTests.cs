/*
 * Drives the app's Mandi Rates page through a text-rendered screen against the rates server under
 * AppHost.Servers. The tests check listing, search, paging, refresh, the two layouts, filters,
 * detail popups, enquiries, free-view counting, subscription refusal and push notifications. Each
 * test seeds the single settings row with its own licence before the app starts, so the server's
 * per-licence state stays apart between tests: free-view counters, recorded enquiries and tokens.
 * Assertions read the rendered text and the files the server writes in its state directory. One
 * test reaches private fields by reflection to make a single request fail.
 */
using System.Reflection;
using System.Text.Json;
using Device;
using Handset;
using solver.mandi.app.ui.Models;
using solver.mandi.app.ui.Pages;
using solver.mandi.app.ui.Services;
using solver.mandi.app.ui.ViewModels;
using solver.mandi.shared.Models;
using static solver.mandi.Tests.AppHost;

namespace solver.mandi.Tests;

public class RatesTests
{
    // The app behind its own licence (App.LicenseNo is the Bearer the rates server counts free views by).
    static TextScreen StartAs(string licence) =>
        AppHost.StartActivated(seed: async db =>
        {
            // The seed expects exactly one settings row; Single throws when there are none or
            // several, and the start fails before any assertion runs.
            var settings = (await db.GetAllAsync<SettingsModel>()).Single();
            settings.LicNo = licence;
            await db.SaveAsync(settings);
        });

    // The Mandi Rates page, opened from the dashboard ticker.
    static TextScreen OpenRates(string licence)
    {
        var screen = StartAs(licence);
        // The ticker frame is found by its name, so renaming it breaks every test that opens the
        // rates page through OpenRates.
        screen.Tap("MandiTickerFrame");
        return screen;
    }

    /// <summary>
    /// Keeps only rendered lines that begin with '#'. The tests address these rows as "#n" (for
    /// example "#3 ›"), so counts here are rate counts and leave out labels and buttons.
    /// </summary>
    static List<string> Rows(TextScreen screen) =>
        screen.Render().Split('\n').Where(line => line.StartsWith('#')).ToList();


    /// <summary>
    /// Reads a server state file whole. Recorded, below it, parses only the last line that holds
    /// the given text, and Last throws when no line does, so a missing record fails the test at
    /// that call.
    /// </summary>
    static string ServerFile(string name) => File.ReadAllText(Path.Combine(AppHost.Servers.StateDir, name));

    // The last line the rates server recorded in a .jsonl file that holds the text.
    static JsonElement Recorded(string file, string text) =>
        JsonDocument.Parse(File.ReadLines(Path.Combine(AppHost.Servers.StateDir, file)).Last(l => l.Contains(text))).RootElement;

    [Fact] // job 30: mandi rates
    public void Mandi_rates_are_searched_paged_refreshed_and_shown_as_chat_or_list()
    {
        var screen = OpenRates("R30");
        // The first page holds 50 rates, and the count label shows the same number.
        Assert.Equal(50, Rows(screen).Count);
        Assert.Contains("\"50 rates\"", screen.Render());

        screen.Type("Search item, city, state…", "Azadpur");
        var found = Rows(screen);
        // The search narrows the list: at least one match, fewer than the full page, and every row
        // carries that market's location.
        Assert.InRange(found.Count, 1, 49);
        Assert.All(found, row => Assert.Contains("Azadpur, Delhi", row));
        Assert.Contains($"\"{found.Count} rates\"", screen.Render());
        // Clearing the search restores the unfiltered first page before the paging checks.
        screen.Type("Search item, city, state…", "");

        screen.Tap("Load More");
        // Load More appends the next page: 50 + 22 = 72. The filter test shows there is no further
        // page after 72.
        Assert.Equal(72, Rows(screen).Count);
        // A pull-to-refresh reloads only the first page and drops the 22 appended rows.
        screen.Pull();
        Assert.Equal(50, Rows(screen).Count);

        // ☰ switches to the list layout, where each row ends in a › button. 💬 switches back to the
        // chat layout, whose rows offer the 👁 and Report swipes.
        screen.Tap("☰");
        var rows = Rows(screen);
        Assert.Equal(50, rows.Count);
        Assert.Contains("<›>", rows[0]);
        screen.Tap("💬");
        Assert.Contains("{swipe 👁 Report}", Rows(screen)[0]);
    }

    [Fact] // job 31: rate detail and enquiry
    public void Rate_detail_counts_a_free_view_and_the_enquiry_is_sent()
    {
        var screen = OpenRates("R31");
        screen.Tap("☰");
        // The rate is read from row 3's binding before the tap, so the popup's labels can be
        // compared with the model's own values.
        var rate = (MandiRate)View<Element>(screen, "#3").BindingContext;
        screen.Tap("#3 ›");

        Assert.IsType<RateDetailPopup>(Screen.Popups.Single());
        Assert.Equal((rate.Item, $"📍 {rate.City}, {rate.State}"), (View<Label>(screen, "ItemLabel").Text, View<Label>(screen, "LocationLabel").Text));
        // Opening the detail spends one free view on the server. There are five to begin with (see
        // the free-views test), so four are left.
        Assert.Equal("4", ServerFile("free-views/R31.txt").Trim());

        screen.Tap("Send Enquiry");
        // An empty enquiry is refused with an alert, which must be dismissed before the editor can
        // be used.
        Assert.Contains("Pehle apni enquiry likho.", screen.Render());
        screen.Answer("OK");

        screen.Type("EnquiryEditor", "Need 20 bags by Friday");
        screen.Tap("Send Enquiry");
        Assert.True(View<Label>(screen, "EnquirySentLabel").IsVisible);
        var enquiry = Recorded("enquiries.jsonl", "\"R31\"");    // the only one: the empty enquiry was not sent
        Assert.Equal((rate.Id, "Need 20 bags by Friday"), (enquiry.GetProperty("rate_id").GetInt32(), enquiry.GetProperty("enquiry_message").GetString()));
        // Recorded only looks at the last matching line; this counts every line for the licence.
        Assert.Single(ServerFile("enquiries.jsonl").Split('\n'), l => l.Contains("\"R31\""));
        screen.Tap("✕");
    }

    [Fact] // job 32: subscription
    public void Unpaid_badge_and_Subscribe_swipe_whose_code_is_refused()
    {
        var screen = OpenRates("R32");
        // A fresh licence is shown as unpaid with the "Free" badge.
        Assert.Contains("\"Free\"", screen.Render());

        screen.Tap("#1 Subscribe");
        Assert.IsType<ActivateSubscriptionPage>(screen.Page);
        screen.Type("CodeEntry", "PAID-2026");
        screen.Tap("ActivateButton");
        // The page stays open with the refusal in its status label; the refusal test below shows
        // that a different code gets the same answer.
        Assert.Equal("Activation code is not valid.", View<Label>(screen, "StatusLabel").Text);
    }

    [Fact] // job 33: push notifications
    public void Push_token_is_registered_and_the_opened_notification_shows_its_citys_rates()
    {
        var screen = StartAs("R33");
        // Token hands the app a push token. The app keeps it in secure storage, here a JSON file
        // under the data folder, and sends it to the server together with the licence.
        screen.Token("token-R33");
        var stored = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path.Combine(AppHost.DataFolder, "secure-storage.json")))!;
        Assert.Equal("token-R33", stored["fcm_token"]);
        Assert.Equal("R33", Recorded("fcm-tokens.jsonl", "token-R33").GetProperty("license_no").GetString());

        screen.Tap("MandiTickerFrame");   // the rates page is open when two messages come, the newest is opened
        screen.Push("Azadpur rates", "Tomato steady", "type=grouped,location=Azadpur");
        screen.Push("Indore rates", "Onion up today", "type=grouped,location=Indore");
        // Phone.Printed records the notifications that were shown; the last one is the newer
        // message.
        Assert.Equal("[notification] Indore rates: Onion up today", Phone.Printed.Last());

        Assert.True(screen.Open());
        Assert.IsType<MandiRatesPage>(screen.Page);
        var rows = Rows(screen);
        // Opening the newest notification keeps the rates page but narrows it to that message's
        // location: 12 rates, all from that city, instead of the first page of 50.
        Assert.Equal(12, rows.Count);
        Assert.All(rows, row => Assert.Contains("Indore, Madhya Pradesh", row));
    }

    [Fact] // rule: the city and date filters narrow the rates; Load More appends the next page until there is none
    public void Rates_filter_narrows_and_Load_More_pages_to_the_end()
    {
        var screen = OpenRates("R-filter");
        screen.Tap("⚙");
        screen.Type("CityEntry", "Lucknow");
        screen.Tap("Apply Filters");
        var rows = Rows(screen);
        // The city filter leaves 12 rates. That is fewer than a page of 50, so no Load More button
        // is shown.
        Assert.Equal(12, rows.Count);
        Assert.All(rows, row => Assert.Contains("Lucknow, Uttar Pradesh", row));
        Assert.DoesNotContain("<Load More>", screen.Render());

        // The date range only applies once its check box is on. A two-day range then leaves two
        // rows, both dated the first day.
        screen.Toggle("UseDateFilterCheck");
        screen.SetDate("FromDatePicker", new DateTime(2026, 12, 15));
        screen.SetDate("ToDatePicker", new DateTime(2026, 12, 16));
        screen.Tap("Apply Filters");
        rows = Rows(screen);
        Assert.Equal(2, rows.Count);
        Assert.All(rows, row => Assert.Contains("\"15 Dec 2026\"", row));

        // Clear drops both filters and reloads the first page of 50.
        screen.Tap("Clear");
        Assert.Equal(50, Rows(screen).Count);
        // a Load More that fails (the server answers 404) leaves the next page to the next Load More
        var api = typeof(MandiRatesViewModel).GetField("_api", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(screen.Page!.BindingContext);
        // Reflection reaches the private fields _api of the view model and _baseUrl of the
        // service. If either is renamed, GetField returns null and the ! turns that into a
        // NullReferenceException. Appending "gone/" to the base address sends the next request to
        // a path the server answers with 404.
        var baseUrl = typeof(MandiApiService).GetField("_baseUrl", BindingFlags.NonPublic | BindingFlags.Instance)!;
        var url = baseUrl.GetValue(api);
        baseUrl.SetValue(api, url + "gone/");
        screen.Tap("Load More");
        // The failed page adds nothing, and the list stays at 50.
        Assert.Equal(50, Rows(screen).Count);
        // With the address restored, the next Load More fetches the page the failed one missed,
        // reaching 72.
        baseUrl.SetValue(api, url);
        screen.Tap("Load More");
        Assert.Equal(72, Rows(screen).Count);
        // Cutting each row at its first space drops the "#n" prefix. 72 distinct contents show
        // that the retried page was neither appended twice nor mixed with the first page.
        Assert.Equal(72, Rows(screen).Select(row => row[row.IndexOf(' ')..]).Distinct().Count());
        Assert.DoesNotContain("<Load More>", screen.Render());
    }

    [Fact] // rule: a subscription code is refused whatever it is; a short one cannot be sent; nothing is activated
    public void Subscription_refusal_leaves_the_rates_unpaid()
    {
        var screen = OpenRates("R-refused");
        screen.Tap("#1 Subscribe");
        screen.Type("CodeEntry", "ABC");
        // A three-character code leaves Activate disabled; the four-character code below enables
        // it.
        Assert.False(View<Button>(screen, "ActivateButton").IsEnabled);

        screen.Type("CodeEntry", "1234");
        screen.Tap("ActivateButton");
        var button = View<Button>(screen, "ActivateButton");
        // After the refusal the button is enabled again and its caption is restored, so another
        // code can be tried.
        Assert.Equal((true, "Activate Karo"), (button.IsEnabled, button.Text));

        screen.Back();
        Assert.IsType<MandiRatesPage>(screen.Page);
        // Going back leaves the rates page still marked unpaid.
        Assert.Contains("\"Free\"", screen.Render());
    }

    [Fact] // rule: each detail seen costs a free view; with none left the server refuses and the popup gives way to its alert
    public void Free_views_run_out_and_the_detail_is_refused()
    {
        var screen = OpenRates("R-views");
        // Five views count the server's counter down from 4 to 0. Each popup is closed with ✕
        // before the next tap.
        for (var left = 4; left >= 0; left--)
        {
            screen.Tap("#1");
            Assert.IsType<RateDetailPopup>(Screen.Popups.Single());
            Assert.Equal(left.ToString(), ServerFile("free-views/R-views.txt").Trim());
            screen.Tap("✕");
        }

        // The sixth tap is refused by the server: no popup opens, the alert shows, and the counter
        // stays at 0 rather than going below it.
        screen.Tap("#1");
        Assert.Empty(Screen.Popups);
        Assert.Contains("No free views left. Subscribe to see rate details.", screen.Render());
        Assert.Equal("0", ServerFile("free-views/R-views.txt").Trim());
        screen.Answer("OK");
    }

    [Fact] // issue 4's case: a rate card's tap (and its Report swipe) opens its detail popup
    public void A_rate_cards_tap_opens_its_detail_popup()
    {
        var screen = OpenRates("R-card");
        // Both the plain tap and the Report swipe of row 2 open the popup. The rate is re-read on
        // each pass.
        foreach (var target in new[] { "#2", "#2 Report" })
        {
            var rate = (MandiRate)View<Element>(screen, "#2").BindingContext;
            screen.Tap(target);
            Assert.IsType<RateDetailPopup>(Screen.Popups.Single());
            // The badge shows the model's own PricePerQuintalDisplay text.
            Assert.Equal((rate.Item, rate.PricePerQuintalDisplay), (View<Label>(screen, "ItemLabel").Text, View<Label>(screen, "RateBadgeLabel").Text));
            screen.Tap("✕");
            Assert.Empty(Screen.Popups);
        }
    }
}
