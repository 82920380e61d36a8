/*
 * Lists accounts whose crate balance is not zero, sorted by name, with a name search box. Each
 * time the page appears it reloads every account from the database into a cached collection, and
 * search text then filters that cache without querying the database again.
 */
using solver.mandi.shared.Models;

namespace solver.mandi.app.ui.Pages;

public partial class CrateBalanceListPage : ContentPage
{
	private System.Collections.ObjectModel.ObservableCollection<OutstandingResult> allResults = [];

    public CrateBalanceListPage()
	{
		InitializeComponent();
	}

	/// <summary>
	/// Reloading on every appearance means balance changes are picked up when the user returns to
	/// the page.
	/// </summary>
	protected override async void OnAppearing()
	{
		base.OnAppearing();
		await LoadOutstandingAsync();
	}

	private async Task LoadOutstandingAsync()
	{
		try
		{
			var accounts = await App.Database.GetAllAsync<AccountModel>();
			// A null balance is treated as zero, so such accounts are left out.
			allResults = new System.Collections.ObjectModel.ObservableCollection<OutstandingResult>(
				accounts.Where(a => (a.cratebalance ?? 0) != 0)
				.OrderBy(a => a.AccountName)
				.Select(a => new OutstandingResult
				{
					AccountName = a.AccountName ?? "",
					Balance = a.cratebalance ?? 0
				}));
			outstandingCollectionView.ItemsSource = allResults;
		}
		catch (Exception ex)
		{
			await DisplayAlert("Error", ex.Message, "OK");
		}
	}

	private void OnSearchTextChanged(
		object sender,
		TextChangedEventArgs e)
	{
		var filter = e.NewTextValue?.ToLower() ?? string.Empty;
		// Empty or whitespace-only search text restores the full cached list.
		if (string.IsNullOrWhiteSpace(filter))
		{
			outstandingCollectionView.ItemsSource = allResults;
			return;
		}
		// Case-insensitive substring match builds a new list from the cache; an account with a
		// null name never matches.
		outstandingCollectionView.ItemsSource = allResults
			.Where(x => x.AccountName?.ToLower().Contains(filter) ?? false)
			.ToList();
	}
}
