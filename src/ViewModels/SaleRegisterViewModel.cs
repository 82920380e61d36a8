/*
 * A view model for a sale register. LoadDataAsync runs as a generated command. It fills
 * InventoryItems with the sales dated between FromDate and ToDate, in date order, and sets the
 * four total strings from the same list. Until the first load, the totals show "0" and "0.00".
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using solver.mandi.shared.Models;

namespace solver.mandi.app.ui.ViewModels;

public partial class SaleRegisterViewModel : ObservableObject
{
    public ObservableCollection<SaleModel> InventoryItems { get; } = new();

    /// <summary>
    /// By default the range runs from 1 January of the current year to today.
    /// </summary>
    [ObservableProperty] private DateTime fromDate = new DateTime(DateTime.Today.Year, 1, 1);
    [ObservableProperty] private DateTime toDate = DateTime.Today;
    [ObservableProperty] private string totalNug = "0";
    [ObservableProperty] private string totalKg = "0.00";
    [ObservableProperty] private string totalExp = "0.00";
    [ObservableProperty] private string totalNetAmt = "0.00";

    // All sales from FromDate to ToDate, both days included, with their totals.
    [RelayCommand]
    private async Task LoadDataAsync()
    {
        // Every stored sale is read, and the date filter runs in memory. Comparing .Date drops the
        // time of day, so a sale at 18:30 on ToDate still counts.
        var sales = await App.Database.GetAllAsync<SaleModel>();
        var result = sales
            .Where(x => x.EntryDate.Date >= FromDate.Date && x.EntryDate.Date <= ToDate.Date)
            .OrderBy(x => x.EntryDate)
            .ToList();

        // The collection is cleared first so that a repeated load replaces the rows instead of
        // adding them twice.
        InventoryItems.Clear();
        foreach (var sale in result)
            InventoryItems.Add(sale);

        TotalNug = result.Sum(x => x.Nug).ToString();
        // "N2" gives two decimals with group separators in the current culture; for example,
        // 1234.5 becomes "1,234.50" in an English culture. TotalNug takes no format.
        TotalKg = result.Sum(x => x.Kg).ToString("N2");
        TotalExp = result.Sum(x => x.Exp).ToString("N2");
        TotalNetAmt = result.Sum(x => x.NetAmount).ToString("N2");
    }
}
