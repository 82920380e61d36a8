/*
 * Lists crate issue receipts from the local database, newest first, narrowed by the two date
 * pickers, the search text and an Entry value containing "isu". Loading fills a cached list,
 * ApplyFilters rebuilds the bound collection from it, and the date, search and delete handlers
 * keep both in step. Deleting a row first subtracts its crate balance from the account, then
 * removes the receipt.
 */
using Microsoft.Maui.ApplicationModel;
using solver.mandi.shared.Models;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System;

namespace solver.mandi.app.ui.Pages;

public partial class CrateIssueList : ContentPage
{
	public ObservableCollection<SelectedcrateReceiptModel> InventoryItems { get; set; } = new ObservableCollection<SelectedcrateReceiptModel>();

	/// <summary>
	/// Unfiltered cache that every filter pass reads from, so clearing the search brings rows back
	/// without a database reload.
	/// </summary>
	private List<SelectedcrateReceiptModel> _allReceipts = new List<SelectedcrateReceiptModel>();

	public CrateIssueList()
	{
		InitializeComponent();
		BindingContext = this;

		LoadReceipts();

		fromDatePicker.DateSelected += OnFilterChanged;
		toDatePicker.DateSelected += OnFilterChanged;
	}

	protected override void OnAppearing()
	{
		base.OnAppearing();
		// Reloads on each appearance, so changes saved after navigating to the edit page show on
		// return.
		LoadReceipts();
	}

	private async void LoadReceipts()
	{
		var receipts = await App.Database.GetAllAsync<CrateReceiptModel>();
		_allReceipts = receipts
			.OrderByDescending(r => r.EntryDate)
			.Select(receipt => new SelectedcrateReceiptModel
			{
				CrateReceipt = receipt
            })
			.ToList();

		ApplyFilters();
	}

	private void ApplyFilters()
	{
		var from = fromDatePicker.Date;
		var to = toDatePicker.Date;
		var search = searchBar.Text?.ToLower() ?? "";

		// Only the date part is compared, so both bounds are inclusive; receipts without an
		// EntryDate never pass.
		var filtered = _allReceipts
			 .Where(x => x.CrateReceipt.EntryDate.HasValue &&
						x.CrateReceipt.EntryDate.Value.Date >= from &&
						x.CrateReceipt.EntryDate.Value.Date <= to &&
						(x.CrateReceipt.AccountName?.ToLower().Contains(search) == true ||
						 x.CrateReceipt.CrateRemarks?.ToLower().Contains(search) == true)
					  && x.CrateReceipt.Entry?.ToLower().Contains("isu") == true)
			.ToList();

        InventoryItems.Clear();
		foreach (var item in filtered)
			InventoryItems.Add(item);
	}

	private void OnSearchChanged(object sender, TextChangedEventArgs e) => ApplyFilters();
	private void OnFilterChanged(object sender, DateChangedEventArgs e) => ApplyFilters();


	private async void OnEditClicked(object sender, EventArgs e)
	{
		if (sender is Button btn && btn.CommandParameter is CrateReceiptModel receipt)
		{
			await Navigation.PushAsync(new CrateIssuePage(receipt));
		}

	}

	private async void OnDeleteClicked(object sender, EventArgs e)
	{
		if (sender is Button btn && btn.CommandParameter is SelectedcrateReceiptModel sel)
		{
			bool confirm = await DisplayAlert("Delete",
				$"Delete crate issue for {sel.CrateReceipt.AccountName}?", "Delete", "Cancel");
			if (!confirm) return;

			// IFNULL treats a missing balance as 0, so a null balance with CrateBalance 5 becomes
			// -5.
			await App.Database.QueryAsync<AccountModel>("UPDATE Account SET cratebalance = IFNULL(cratebalance, 0) - ? WHERE AccountID = ?", sel.CrateReceipt.CrateBalance, sel.CrateReceipt.AccountID);
			await App.Database.DeleteAsync(sel.CrateReceipt);
			// Removing from both lists hides the row at once and keeps a later filter pass from
			// showing it again.
			InventoryItems.Remove(sel);
			_allReceipts.Remove(sel);
		}
	}
}
