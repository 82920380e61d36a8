/*
 * Json.NET shapes for the mandi rates list. MandiRate maps one rate and adds the display strings
 * that views bind to; JsonIgnore keeps those strings out of serialisation. RatesResponse wraps one
 * page of rates with its Pagination. RateFilter turns a search into the query text.
 */
using Newtonsoft.Json;

namespace solver.mandi.app.ui.Models;

// One rate of the mandi rates API (mandi-rates.php), shown by the rates page and the dashboard ticker.
public class MandiRate
{
    [JsonProperty("id")] public int Id { get; set; }
    [JsonProperty("item")] public string Item { get; set; } = string.Empty;
    [JsonProperty("city")] public string City { get; set; } = string.Empty;
    [JsonProperty("state")] public string State { get; set; } = string.Empty;
    // Rate is per Unit (e.g. "Quintal"); RateNug and RateKg are 0 when the mandi gave none.
    [JsonProperty("rate")] public decimal Rate { get; set; }
    [JsonProperty("rate_nug")] public decimal RateNug { get; set; }
    [JsonProperty("rate_kg")] public decimal RateKg { get; set; }
    [JsonProperty("unit")] public string Unit { get; set; } = string.Empty;
    [JsonProperty("rate_date")] public DateTime RateDate { get; set; }
    [JsonProperty("is_subscribed")] public bool IsSubscribed { get; set; }

    [JsonIgnore] public string ItemName => Item;

    /// <summary>
    /// Any rate of zero or below is dropped. For example, RateNug 120 with RateKg 0 gives
    /// "₹120/nug", and both at zero give empty text.
    /// </summary>
    [JsonIgnore]
    public string ItemSubText => string.Join(" · ", new[]
    {
        RateNug > 0 ? $"₹{RateNug:N0}/nug" : "",
        RateKg > 0 ? $"₹{RateKg:N2}/kg" : ""
    }.Where(s => s.Length > 0));

    /// <summary>
    /// For example, Rate 2500 with Unit "Quintal" gives "₹2,500/Quintal" under a comma-grouping
    /// culture. A blank Unit drops the slash part.
    /// </summary>
    [JsonIgnore]
    public string PricePerQuintalDisplay => $"₹{Rate:N0}" + (string.IsNullOrWhiteSpace(Unit) ? "" : $"/{Unit}");

    /// <summary>
    /// Without a State only City shows, and City may itself be empty.
    /// </summary>
    [JsonIgnore]
    public string LocationDisplay => string.IsNullOrWhiteSpace(State) ? City : $"{City}, {State}";

    /// <summary>
    /// RateDate is a non-nullable DateTime, so a missing rate_date shows as 01 Jan.
    /// </summary>
    [JsonIgnore] public string DateDisplay => RateDate.ToString("dd MMM");

    [JsonIgnore] public string RecordedDateDisplay => RateDate.ToString("dd MMM yyyy");
}

// Answer of mandi-rates.php.
public class RatesResponse
{
    [JsonProperty("success")] public bool Success { get; set; }
    [JsonProperty("message")] public string Message { get; set; }
    [JsonProperty("data")] public List<MandiRate> Data { get; set; } = new();
    [JsonProperty("pagination")] public Pagination Pagination { get; set; } = new();
}

public class Pagination
{
    /// <summary>
    /// If the server leaves these fields out, the defaults of 1 stay in place.
    /// </summary>
    [JsonProperty("current_page")] public int CurrentPage { get; set; } = 1;
    [JsonProperty("total_pages")] public int TotalPages { get; set; } = 1;
}

// The query of mandi-rates.php.
public class RateFilter
{
    public string City { get; set; } = string.Empty;
    public string State { get; set; } = string.Empty;
    public string Item { get; set; } = string.Empty;
    public DateTime? FromDate { get; set; }
    public DateTime? ToDate { get; set; }
    public int Page { get; set; } = 1;
    public int Limit { get; set; } = 50;

    /// <summary>
    /// Blank text filters are skipped; set ones are trimmed and URL-escaped. Dates go as
    /// yyyy-MM-dd, and page and limit are always sent. For example, only Item " Apple " gives
    /// "item=Apple&amp;page=1&amp;limit=50", with no leading "?".
    /// </summary>
    public string ToQueryString()
    {
        var parts = new List<string>();
        if (!string.IsNullOrWhiteSpace(City)) parts.Add("city=" + Uri.EscapeDataString(City.Trim()));
        if (!string.IsNullOrWhiteSpace(State)) parts.Add("state=" + Uri.EscapeDataString(State.Trim()));
        if (!string.IsNullOrWhiteSpace(Item)) parts.Add("item=" + Uri.EscapeDataString(Item.Trim()));
        if (FromDate.HasValue) parts.Add("from_date=" + FromDate.Value.ToString("yyyy-MM-dd"));
        if (ToDate.HasValue) parts.Add("to_date=" + ToDate.Value.ToString("yyyy-MM-dd"));
        parts.Add("page=" + Page);
        parts.Add("limit=" + Limit);
        return string.Join("&", parts);
    }
}
