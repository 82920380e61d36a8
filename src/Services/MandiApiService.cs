/*
 * Client for the rates server's PHP endpoints. Each instance owns one HttpClient that keeps its
 * headers in DefaultRequestHeaders, so headers set by one call stay on the client for later calls
 * on the same instance. For that reason SetAuthHeader and SetViewerHeaders remove each header
 * before adding it again. Every endpoint method appends a script name to the base URL, sends the
 * request and deserializes the JSON with Newtonsoft. Failures inside each try block come back as a
 * Success false object, false or null, depending on the method.
 */
using System.Net.Http;
using System.Text;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using solver.mandi.app.ui.Models;

namespace solver.mandi.app.ui.Services
{
    public class MandiApiService
    {
        private readonly HttpClient _http;
        /// <summary>
        /// Every endpoint URL is joined straight onto this value, so it must end with a slash.
        /// </summary>
        private readonly string _baseUrl;
        // Fallback in case App.MandiApiBaseUrl is null
        private const string DefaultBaseUrl = "https://rates.example/mandiapp/rates/api/";

        public MandiApiService()
        {
            // The base URL is read once, at construction, so a later change to App.MandiApiBaseUrl
            // does not reach an existing instance.
            _baseUrl = App.MandiApiBaseUrl ?? DefaultBaseUrl;
            // The 30-second timeout applies to each request. When it fires, the request surfaces
            // as a TaskCanceledException.
            _http = new HttpClient()
            {
                Timeout = TimeSpan.FromSeconds(30)
            };
        }

        // ── Attach Authorization header on EVERY request ──────────
        private void SetAuthHeader()
        {
            // Removing the header first keeps it single-valued across repeated calls. It also
            // clears the header when the license becomes empty, because the add below is then
            // skipped.
            _http.DefaultRequestHeaders.Remove("Authorization");
            var license = App.LicenseNo ?? string.Empty;
            if (!string.IsNullOrEmpty(license))
            {
                _http.DefaultRequestHeaders.TryAddWithoutValidation(
                    "Authorization", $"Bearer {license}");
            }
        }

        // ── Attach viewer headers for anonymous tracking ──────────
        private void SetViewerHeaders()
        {
            // Each viewer header is cleared, then added again only when its App value is
            // non-empty. A blank city, for example, sends no X-Viewer-City header at all.
            _http.DefaultRequestHeaders.Remove("X-Viewer-Name");
            _http.DefaultRequestHeaders.Remove("X-Viewer-City");
            _http.DefaultRequestHeaders.Remove("X-Viewer-Mobile");

            if (!string.IsNullOrEmpty(App.CompanyName))
                _http.DefaultRequestHeaders.TryAddWithoutValidation(
                    "X-Viewer-Name", App.CompanyName);

            if (!string.IsNullOrEmpty(App.City))
                _http.DefaultRequestHeaders.TryAddWithoutValidation(
                    "X-Viewer-City", App.City);

            if (!string.IsNullOrEmpty(App.MobileNumber))
                _http.DefaultRequestHeaders.TryAddWithoutValidation(
                    "X-Viewer-Mobile", App.MobileNumber);
        }

        // ── GET /mandi-rates.php ─────────────────────────────────
        public async Task<RatesResponse> GetMandiRatesAsync(RateFilter filter)
        {
            // This request does not call SetAuthHeader, so it carries only the headers that
            // earlier calls on this instance left on the client.
            var url = _baseUrl + "mandi-rates.php?" + filter.ToQueryString();
            try
            {
                var response = await _http.GetAsync(url);
                var json = await response.Content.ReadAsStringAsync();
                // A non-success response keeps the status code and at most the first 200
                // characters of the body. For example, a 500 with a 1,000-character HTML page
                // yields Server error 500 followed by the page's first 200 characters.
                if (!response.IsSuccessStatusCode)
                    return new RatesResponse { Success = false,
                        Message = $"Server error {(int)response.StatusCode}: {json.Substring(0, Math.Min(200, json.Length))}" };
                var result = JsonConvert.DeserializeObject<RatesResponse>(json);
                // A JSON body of null deserializes to null, which becomes a failure response here
                // instead of being returned.
                return result ?? new RatesResponse { Success = false, Message = "Invalid response from server" };
            }
            catch (HttpRequestException ex)
            {
                return new RatesResponse { Success = false, Message = "Network error: " + ex.Message };
            }
            catch (TaskCanceledException)
            {
                // The client timeout surfaces as this exception, so it is caught before the
                // general handler.
                return new RatesResponse { Success = false, Message = "Request timed out. Check internet connection." };
            }
            catch (Exception ex)
            {
                return new RatesResponse { Success = false, Message = "Error: " + ex.Message };
            }
        }

        // ── GET /mandi-rates-detail.php ───────────────────────────
        public async Task<RateDetailResponse?> GetRateDetailAsync(int rateId)
        {
            try
            {
                SetAuthHeader();
                var url = $"{_baseUrl}mandi-rates-detail.php?id={rateId}";
                var response = await _http.GetAsync(url);
                var json = await response.Content.ReadAsStringAsync();
                // A body whose first non-blank character is not { (an HTML error page, say) is
                // reported by its status code alone. The whitespace check runs first, so TrimStart
                // always leaves at least one character to index.
                if (string.IsNullOrWhiteSpace(json) || json.TrimStart()[0] != '{')
                    return new RateDetailResponse { Success = false, Message = $"Server error ({(int)response.StatusCode})" };
                // Unlike the rates call, a null deserialization result is passed through, so
                // callers must handle null as well as Success false.
                return JsonConvert.DeserializeObject<RateDetailResponse>(json);
            }
            catch (HttpRequestException)
            {
                return new RateDetailResponse { Success = false, Message = "Network error. Check internet connection." };
            }
            catch (Exception)
            {
                return new RateDetailResponse { Success = false, Message = "Could not load details. Try again." };
            }
        }

        // ── POST /contact-seller.php ──────────────────────────────
        public async Task<bool> ContactSellerAsync(int rateId,
            string userRole, string enquiryMessage = "")
        {
            try
            {
                SetAuthHeader();
                // This endpoint also sets the viewer headers, and once set they stay on this
                // client for later calls.
                SetViewerHeaders();
                // The anonymous object's property names become the JSON keys rate_id, user_role
                // and enquiry_message.
                var body = new
                {
                    rate_id         = rateId,
                    user_role       = userRole,
                    enquiry_message = enquiryMessage
                };
                var content = new StringContent(
                    JsonConvert.SerializeObject(body),
                    Encoding.UTF8, "application/json");
                var url      = _baseUrl + "contact-seller.php";
                var response = await _http.PostAsync(url, content);
                var json     = await response.Content.ReadAsStringAsync();
                var result   = JsonConvert.DeserializeObject<ContactSellerResponse>(json);
                // The HTTP status is not checked. The result depends only on the body's Success
                // flag, and a missing body or a parse exception yields false.
                return result?.Success ?? false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        // ── GET /check-subscription.php ───────────────────────────
        public async Task<SubscriptionStatus?> CheckSubscriptionAsync()
        {
            try
            {
                SetAuthHeader();
                var url  = _baseUrl + "check-subscription.php";
                // GetStringAsync throws on a non-success status, so an error response lands in the
                // catch and returns null.
                var json = await _http.GetStringAsync(url);
                return JsonConvert.DeserializeObject<SubscriptionStatus>(json);
            }
            catch (Exception)
            {
                return null;
            }
        }

        // ── POST /activate-subscription.php ─────────────────────
        public async Task<ActivateSubscriptionResponse?> ActivateSubscriptionAsync(
            string activationCode)
        {
            try
            {
                SetAuthHeader();
                var body = new { activation_code = activationCode };
                var content = new StringContent(
                    JsonConvert.SerializeObject(body),
                    Encoding.UTF8, "application/json");
                var url      = _baseUrl + "activate-subscription.php";
                var response = await _http.PostAsync(url, content);
                var json     = await response.Content.ReadAsStringAsync();
                // The body is deserialized whatever the status code, so a server error that still
                // returns JSON comes back as an ordinary response object.
                return JsonConvert.DeserializeObject<ActivateSubscriptionResponse>(json);
            }
            catch (Exception)
            {
                return null;
            }
        }

        // ── POST /register-fcm-token.php ──────────────────────────
        public async Task<bool> RegisterFcmTokenAsync(
            string fcmToken, string deviceType = "android")
        {
            try
            {
                // Here the license number travels in the body instead of through SetAuthHeader,
                // and an empty string is sent when no license is set.
                var body = new
                {
                    license_no = App.LicenseNo ?? string.Empty,
                    fcm_token  = fcmToken,
                    device_type = deviceType
                };
                var content = new StringContent(
                    JsonConvert.SerializeObject(body),
                    Encoding.UTF8, "application/json");
                var url      = _baseUrl + "register-fcm-token.php";
                var response = await _http.PostAsync(url, content);
                var json     = await response.Content.ReadAsStringAsync();
                var result   = JsonConvert.DeserializeObject<RegisterTokenResponse>(json);
                return result?.Success ?? false;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
