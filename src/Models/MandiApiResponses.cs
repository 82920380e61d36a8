using Newtonsoft.Json;

namespace solver.mandi.app.ui.Models;

// Answer of mandi-rates-detail.php; Data is null when the server refuses (no free views left, unknown rate).
public class RateDetailResponse
{
    [JsonProperty("success")] public bool Success { get; set; }
    [JsonProperty("message")] public string Message { get; set; }
    [JsonProperty("data")] public RateDetail Data { get; set; }
}

public class RateDetail
{
    [JsonProperty("item")] public string Item { get; set; }
    [JsonProperty("rate_display")] public string RateDisplay { get; set; }
    [JsonProperty("city")] public string City { get; set; }
    [JsonProperty("state")] public string State { get; set; }
    [JsonProperty("date")] public string Date { get; set; }
}

// Answer of check-subscription.php.
public class SubscriptionStatus
{
    [JsonProperty("is_subscribed")] public bool IsSubscribed { get; set; }
    [JsonProperty("free_views_remaining")] public int? FreeViewsRemaining { get; set; }
}

// Answer of activate-subscription.php.
public class ActivateSubscriptionResponse
{
    [JsonProperty("success")] public bool Success { get; set; }
    [JsonProperty("message")] public string Message { get; set; }
}

// Answer of contact-seller.php.
public class ContactSellerResponse
{
    [JsonProperty("success")] public bool Success { get; set; }
}

// Answer of register-fcm-token.php.
public class RegisterTokenResponse
{
    [JsonProperty("success")] public bool Success { get; set; }
}
