using solver.mandi.app.ui.ViewModels;

namespace solver.mandi.app.ui.Pages;

public partial class InventoryPage : ContentPage
{
    private readonly InventoryPageViewModel _vm;

    public InventoryPage(InventoryPageViewModel vm)
    {
        InitializeComponent();
        BindingContext = _vm = vm;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _vm.LoadInventoryCommand.ExecuteAsync(null);
    }

    private async void OnHomeClicked(object? sender, EventArgs e)
    {
        try { await Shell.Current.GoToAsync("//mainpage"); }
        catch { await Shell.Current.GoToAsync("//DashboardPage"); }
    }

    private async void OnFitClicked(object? sender, EventArgs e)
    {
        await _vm.SetFullRangeCommand.ExecuteAsync(null);
    }
}
