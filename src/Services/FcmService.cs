/*
 * Connects push notification tokens to the server and reacts when a notification is tapped. Tokens
 * from the messaging callback go through SaveAndRegisterTokenAsync, which stores them under the
 * secure-storage key fcm_token and registers them. InitializeAsync later reads that same key and
 * registers again, so it has something to send only after a token has been saved. A tap navigates
 * to the rates page and, for grouped notifications, broadcasts a city filter. Each async entry
 * point catches its own exceptions.
 */
using Android.OS;
using Microsoft.Maui.Storage;

namespace solver.mandi.app.ui.Services
{
    public class FcmService
    {
        private readonly MandiApiService _apiService;

        public FcmService(MandiApiService apiService)
        {
            _apiService = apiService;
        }

        // ── Initialize and register token after login ─────────────
        public async Task InitializeAsync()
        {
            try
            {
                await InitializeAndroidAsync();
            }
            catch (Exception ex)
            {
                // FCM init failed — app works fine without push notifications
            }
        }

        
        private async Task InitializeAndroidAsync()
        {
            // Android 13+ notification permission
            if (OperatingSystem.IsAndroidVersionAtLeast(33))
            {
                // API level 33 is where the runtime notification permission begins. If the user
                // denies it, token registration is skipped for this call.
                var status = await Permissions.RequestAsync<Permissions.PostNotifications>();
                if (status != PermissionStatus.Granted)
                    return;
            }

            // Get FCM token and register with server
            var token = await GetStoredTokenAsync();
            if (!string.IsNullOrEmpty(token))
            {
                // The device type is fixed to android, which matches the only platform branch
                // here.
                await _apiService.RegisterFcmTokenAsync(token, "android");
            }
        }
        
        // ── Get stored FCM token ──────────────────────────────────
        public static async Task<string?> GetStoredTokenAsync()
        {
            try
            {
                return await SecureStorage.GetAsync("fcm_token");
            }
            catch
            {
                return null;
            }
        }

        // ── Save token after FCM callback ─────────────────────────
        public static async Task SaveAndRegisterTokenAsync(string token)
        {
            try
            {
                await SecureStorage.SetAsync("fcm_token", token);
                
                // The method is static, so it cannot use the injected service and builds its own.
                // That client reads the base URL when it is created and the license number when
                // the request is sent.
                var apiService = new MandiApiService();
                await apiService.RegisterFcmTokenAsync(token, "android");
            }
            catch (Exception ex)
            {
                // Save failed silently
            }
        }

        // ── Handle notification tap — navigate to rates page ──────
        public static async Task HandleNotificationTappedAsync(IDictionary<string, string> data)
        {
            try
            {
                // A payload without a type key is treated as a summary notification, which only
                // navigates.
                var type = data.TryGetValue("type", out var t) ? t : "summary";

                if (Shell.Current != null)
                {
                    await Shell.Current.GoToAsync("MandiRatesPage");

                    // Grouped notification — apply the city filter
                    if (type == "grouped" && data.TryGetValue("location", out var location))
                    {
                        // The message is sent only after navigation has been awaited, with the
                        // location value as its argument. The sender is a throwaway service
                        // instance.
                        MessagingCenter.Send(new FcmService(new MandiApiService()), "ApplyCityFilter", location);
                    }
                }
            }
            catch (Exception ex)
            {
                // Navigation error — ignore
            }
        }
    }
}
