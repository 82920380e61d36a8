/*
 * A menu page whose button handlers each create a new report page and push it onto the navigation
 * stack, so going back returns here. The handlers share no state and depend on no call order.
 */
using solver.mandi.app.ui.Services;
using Microsoft.Maui.Controls;
namespace solver.mandi.app.ui.Pages;

public partial class ReportsPage : ContentPage
{
	public ReportsPage()
	{
		// Builds the controls from the page's XAML and attaches the handlers it names; without
		// this call no button reaches the methods below.
		InitializeComponent();
	}

	/// <summary>
	/// These handlers are async void to match the event signature. Because each tap builds a new
	/// page, no report state carries over between visits.
	/// </summary>
	private async void OnCustomerLedgerClicked(object sender, EventArgs e)
	{
		await Navigation.PushAsync(new CustomerLedger());
	}
	private async void OnOutstandingReportClicked(object sender, EventArgs e)
	{
		await Navigation.PushAsync(new OutstandingPage());
	}

	private async void OnSaleRegisterClicked(object sender, EventArgs e)
	{
		await Navigation.PushAsync(new SaleRegisterPage());
	}

	private async void OnInventoryReportClicked(object sender, EventArgs e)
	{
		await Navigation.PushAsync(new InventoryPage());
	}

	private async void OnCrateLedgerClicked(object sender, EventArgs e)
	{
		await Navigation.PushAsync(new CrateLedger());
	}

	private async void OnCrateBalanceClicked(object sender, EventArgs e)
	{
		await Navigation.PushAsync(new CrateBalanceListPage());
	}

	private async void OnReceiptBookClicked(object sender, EventArgs e)
	{
		await Navigation.PushAsync(new RecPage());
	}

	private async void OnPaymentBookClicked(object sender, EventArgs e)
	{
		await Navigation.PushAsync(new PayPage());
	}

	private async void OnCrateIssueListClicked(object sender, EventArgs e)
	{
		await Navigation.PushAsync(new CrateIssueList());
	}

	private async void OnCrateReceiptRegisterClicked(object sender, EventArgs e)
	{
		await Navigation.PushAsync(new CrtPage());
	}
}
