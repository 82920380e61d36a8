/*
 * Holds the rate list for a view. Rates are fetched page by page from MandiApiService, using a
 * RateFilter built from the filter fields. The loaded rates are then narrowed by the search text
 * into FilteredRates. Construction starts a subscription check and then the first load, without
 * waiting for either. Every load goes through LoadRatesAsync, which lets only one run at a time
 * through IsLoading.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using solver.mandi.app.ui.Models;
using solver.mandi.app.ui.Services;

namespace solver.mandi.app.ui.ViewModels;

public partial class MandiRatesViewModel : ObservableObject
{
    private readonly MandiApiService _api;

    [ObservableProperty] private ObservableCollection<MandiRate> rates = new();
    [ObservableProperty] private bool isLoading;
    [ObservableProperty] private bool isRefreshing;
    [ObservableProperty] private bool hasMorePages;
    [ObservableProperty] private string statusMessage = string.Empty;
    [ObservableProperty] private bool isSubscribed;
    [ObservableProperty] private int freeViewsRemaining = 5;
    [ObservableProperty] private string freeViewsBadge = "5 free views left";
    [ObservableProperty] private bool isListView;
    [ObservableProperty] private string chatSearchText = string.Empty;
    /// <summary>
    /// Filled in place and never replaced, so anything bound to FilteredRates sees each Clear and
    /// Add.
    /// </summary>
    private readonly ObservableCollection<MandiRate> _filteredRates = new();
    public ObservableCollection<MandiRate> FilteredRates => _filteredRates;

    partial void OnChatSearchTextChanged(string value) => RefreshFilteredRates();

    /// <summary>
    /// Rebuilds the visible list from Rates. Blank or whitespace-only search text shows every
    /// loaded rate. Otherwise a rate stays if its Item, City or State contains the trimmed text,
    /// ignoring case.
    /// </summary>
    internal void RefreshFilteredRates()
    {
        _filteredRates.Clear();
        var q = ChatSearchText.Trim();
        var src = (!string.IsNullOrEmpty(q))
            ? Rates.Where(r =>
                r.Item.Contains(q, StringComparison.OrdinalIgnoreCase) ||
                r.City.Contains(q, StringComparison.OrdinalIgnoreCase) ||
                r.State.Contains(q, StringComparison.OrdinalIgnoreCase))
            : Rates;
            
        foreach (var r in src)
            _filteredRates.Add(r);
    }

    // Filter state
    [ObservableProperty] private string filterCity = string.Empty;
    [ObservableProperty] private string filterState = string.Empty;
    [ObservableProperty] private string filterItem = string.Empty;
    [ObservableProperty] private DateTime filterFromDate = DateTime.Today.AddDays(-30);
    [ObservableProperty] private DateTime filterToDate = DateTime.Today;
    [ObservableProperty] private bool useDateFilter;

    private RateFilter _currentFilter = new();
    private int _currentPage = 1;
    private const int PageSize = 50;

    public MandiRatesViewModel(MandiApiService api)
    {
        _api = api;
        // Started without awaiting, so the constructor returns before any rates arrive; the
        // subscription is checked before the first page is requested.
        _ = LoadInitialAsync();
    }

    private async Task LoadInitialAsync()
    {
        await CheckSubscriptionAsync();
        await LoadRatesAsync(reset: true);
    }

    [RelayCommand]
    private async Task ApplyFilterAsync()
    {
        // The filter fields are copied into a new page-one filter here, so later edits to them
        // take effect only on the next apply or refresh.
        _currentFilter = BuildFilter(page: 1);
        await LoadRatesAsync(reset: true);
    }

    [RelayCommand]
    private async Task ClearFilterAsync()
    {
        // Reset filter fields
        FilterCity = string.Empty;
        FilterState = string.Empty;
        FilterItem = string.Empty;
        FilterFromDate = DateTime.Today.AddDays(-30);
        FilterToDate = DateTime.Today;
        UseDateFilter = false;
        // Built directly rather than through BuildFilter, so City, State, Item and both dates keep
        // RateFilter's own defaults.
        _currentFilter = new RateFilter { Page = 1, Limit = PageSize };
        await LoadRatesAsync(reset: true);
    }

    [RelayCommand]
    private async Task LoadMoreAsync()
    {
        if (!HasMorePages || IsLoading) return;
        // The next page is asked for; only a successful load makes it the current page (the
        // server's), so after a failed one the same page is asked for again.
        _currentFilter.Page = _currentPage + 1;
        await LoadRatesAsync(reset: false);
    }

    [RelayCommand]
    private async Task RefreshAsync()
    {
        _currentFilter = BuildFilter(page: 1);
        await LoadRatesAsync(reset: true);
        IsRefreshing = false;
    }

    private async Task LoadRatesAsync(bool reset)
    {
        // A load requested while another is running returns at once; a filter set meanwhile is
        // loaded when the running one ends.
        if (IsLoading) return;
        IsLoading = true;
        StatusMessage = string.Empty;
        // Kept so the finally block can tell whether _currentFilter was replaced while the request
        // ran.
        var filter = _currentFilter;

        try
        {
            var response = await _api.GetMandiRatesAsync(filter);

            if (response is null || !response.Success)
            {
                StatusMessage = response?.Message ?? "Could not load rates. Check your internet connection.";
                return;
            }

            // Rates are cleared only after a successful response, so a failed reset load keeps the
            // old list.
            if (reset) Rates.Clear();
            foreach (var item in response.Data) Rates.Add(item);

            // The page number comes from the server's pagination, not from the request. With
            // CurrentPage 2 and TotalPages 3, HasMorePages is true; with 3 of 3 it is false.
            _currentPage = response.Pagination.CurrentPage;
            HasMorePages = _currentPage < response.Pagination.TotalPages;

            if (Rates.Count == 0) StatusMessage = "No rates found for the selected filters.";
            RefreshFilteredRates();
        }
        catch (Exception ex)
        {
            StatusMessage = $"Error: {ex.Message}";
        }
        finally
        {
            IsLoading = false;
            if (filter != _currentFilter) await LoadRatesAsync(reset: true);
        }
    }

    private async Task CheckSubscriptionAsync()
    {
        try
        {
            var status = await _api.CheckSubscriptionAsync();
            IsSubscribed = status?.IsSubscribed ?? false;
            // With no status, IsSubscribed is false and the count falls back to 5; a subscribed
            // status without a count gives 999. The badge reads "1 free view left" for one and "3
            // free views left" for three.
            FreeViewsRemaining = status?.FreeViewsRemaining ?? (IsSubscribed ? 999 : 5);
            FreeViewsBadge = IsSubscribed ? "Premium" : $"{FreeViewsRemaining} free view{(FreeViewsRemaining == 1 ? "" : "s")} left";
        }
        catch { IsSubscribed = false; }
    }

    public void RefreshFreeViewsBadge(int remaining)
    {
        FreeViewsRemaining = remaining;
        FreeViewsBadge = IsSubscribed ? "Premium" : $"{remaining} free view{(remaining == 1 ? "" : "s")} left";
    }

    private RateFilter BuildFilter(int page) => new()
    {
        City = FilterCity,
        State = FilterState,
        Item = FilterItem,
        FromDate = UseDateFilter ? FilterFromDate : null,
        ToDate = UseDateFilter ? FilterToDate : null,
        Page = page,
        Limit = PageSize
    };

    /// <summary>
    /// Rebuilds the whole filter from every current field, not only the city, and starts the load
    /// without awaiting it.
    /// </summary>
    public void ApplyCityFilter(string city)
    {
        FilterCity = city;
        _ = ApplyFilterAsync();
    }
}
