/*
 * Lets a user record crates received from an account, edit or delete an existing receipt, and
 * print a slip over Bluetooth. OnAppearing loads accounts and crate types from App.Database, then
 * either fills the form from the receipt passed to the constructor or clears it. Both save
 * handlers go through SaveCrateReceiptAsync. It first undoes the receipt's earlier effect on the
 * account's cratebalance, then stores the new quantity and subtracts it again. The print path
 * saves first, then builds a text slip with ESC/POS emphasis codes and sends it to
 * BluetoothPrinterService.
 */
using Microsoft.Maui.Controls;
using solver.mandi.app.ui.Services;
using solver.mandi.shared.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;


namespace solver.mandi.app.ui.Pages;

public partial class CrateReceiptPage : ContentPage
{
	List<AccountModel> _allAccounts = new();
	AccountModel? _selectedAccount;
	/// <summary>
	/// Maps each crate type name to its ID so that the name chosen in the picker can be turned back
	/// into a CrateTypeID; if two types share a name, the later ID wins.
	/// </summary>
	Dictionary<string, double> crateTypeMap = new();
	/// <summary>
	/// Null means a new entry; the constructor sets it for editing, and SaveCrateReceiptAsync
	/// creates it on the first save so that later saves reuse the same model.
	/// </summary>
	CrateReceiptModel? _editingReceipt;

	public CrateReceiptPage(CrateReceiptModel? receipt = null)
	{
		InitializeComponent();
		_editingReceipt = receipt;
	}

	protected override async void OnAppearing()
	{
		base.OnAppearing();

		// Runs on every appearance, so accounts and crate types are reloaded after returning from
		// other pages.
		_allAccounts = await App.Database.GetAllAsync<AccountModel>();
		accountListView.ItemsSource = _allAccounts;

		await LoadCrateTypeAsync();

		if (_editingReceipt != null)
		{
			PopulateForm(_editingReceipt);
			modifyActionsRow.IsVisible = true;
		}
		else
		{
			ClearForm();
		}
	}

	private async Task LoadCrateTypeAsync()
	{
		var crateType = await App.Database.GetAllAsync<CrateTypeModel>();
		crateTypePicker.Items.Clear();
		crateTypeMap.Clear();
		foreach (var crate in crateType)
		{
			crateTypeMap[crate.CrateTypeName] = crate.CrateTypeID;
			crateTypePicker.Items.Add(crate.CrateTypeName);
		}
	}

	private void PopulateForm(CrateReceiptModel receipt)
	{
		datePicker.Date = receipt.EntryDate ?? DateTime.Today;
		_selectedAccount = _allAccounts.FirstOrDefault(x => x.AccountID == receipt.AccountID);
		accountEntry.Text = _selectedAccount!.AccountName;
		// IndexOf gives -1 when the stored name is no longer among the crate types, which leaves
		// the picker with no selection and blocks saving until one is chosen.
		crateTypePicker.SelectedIndex = crateTypePicker.Items.IndexOf(receipt.CrateTypeName);
		CrateQtyEntry.Text = receipt.CrateQty.ToString();
		remarksEditor.Text = receipt.CrateRemarks ?? "";
	}

	private void ClearForm()
	{
		datePicker.Date = DateTime.Today;
		accountEntry.Text = "";
		_selectedAccount = null;
		crateTypePicker.SelectedIndex = -1;
		CrateQtyEntry.Text = "";
		remarksEditor.Text = "";
		accountPopup.IsVisible = false;
		accountSearchBar.Text = "";
		accountListView.SelectedItem = null;
		accountListView.ItemsSource = _allAccounts;
		// Dropping the edited receipt makes the next save start from a new model.
		_editingReceipt = null;
	}

	void OnAccountEntryTapped(object? sender, EventArgs e)
	{
		accountPopup.IsVisible = true;
		accountSearchBar.Text = "";
		accountSearchBar.Focus();
		accountListView.ItemsSource = _allAccounts;
	}

	void OnSearchTextChanged(object? sender, TextChangedEventArgs e)
	{
		// Both sides are lowercased, giving a case-insensitive substring match; an empty filter
		// matches every account because Contains with an empty string is true.
		var filter = e.NewTextValue?.ToLower() ?? "";
		accountListView.ItemsSource = _allAccounts?
			.Where(a => (a.AccountName ?? "").ToLower().Contains(filter))
			.ToList() ?? new List<AccountModel>();
	}

	void OnAccountSelected(object? sender, SelectionChangedEventArgs e)
	{
		_selectedAccount = e.CurrentSelection.FirstOrDefault() as AccountModel;
		if (_selectedAccount != null)
			accountEntry.Text = _selectedAccount.AccountName;

		accountPopup.IsVisible = false;
		accountEntry.Unfocus();
	}

	private async void OnSaveClicked(object sender, EventArgs e)
	{
		// SaveCrateReceiptAsync shows its own validation messages, so a false result just stops
		// here.
		if (!await SaveCrateReceiptAsync())
		{
			return;
		}

		await DisplayAlert("Saved", "Crate Receipt saved successfully.", "OK");

		// When the page was pushed for editing it returns to the caller; as the root page it is
		// cleared for the next entry.
		if (Navigation.NavigationStack.Count > 1)
		{
			await Navigation.PopAsync();
		}
		else
		{
			ClearForm();
		}
	}

	private async void OnSaveandPrintClicked(object sender, EventArgs e)
	{
		// Account, crate type, quantity and remarks are read before saving, since ClearForm runs
		// after printing and the slip is built from these values.
		var selectedAccount = _selectedAccount;
		var selectedCrateType = crateTypePicker.SelectedItem?.ToString();
		var crateQty = CrateQtyEntry.Text;
		var narration = remarksEditor.Text;

		if (selectedAccount == null)
		{
			await DisplayAlert("Validation", "Please select an account.", "OK");
			return;
		}

		if (string.IsNullOrWhiteSpace(selectedCrateType))
		{
			await DisplayAlert("Validation", "Please select crate marka.", "OK");
			return;
		}

		if (!await SaveCrateReceiptAsync())
		{
			return;
		}

		var settings = (await App.Database.GetAllAsync<SettingsModel>()).FirstOrDefault();

		string companyName = "";
		if (settings != null)
		{
			// Only the first settings row is used; missing fields print as empty text around the
			// commas and line breaks.
			companyName = $"{(settings.CompanyName ?? "")}, {(settings.City ?? "")} \n {(settings.MobileNumber ?? "")} \n" ;
		}

		//  Build printable data
		string myReceiptData = GetPrintData(
			companyName,
			selectedAccount.AccountName ?? string.Empty,
			selectedAccount.Phone ?? string.Empty,
			selectedAccount.City ?? string.Empty,
			selectedCrateType,
			crateQty ?? string.Empty,
			narration ?? string.Empty
		);

		await PrintReceiptAsync(myReceiptData);
		ClearForm();
	}

	private string GetPrintData(
	string companyName,
	string customerName,
	string mobile,
	string area,
	string marka,
	string qty,
	string narration)
	{
		// These are ESC E n sequences; Encoding.ASCII.GetString turns them into control characters
		// inside the returned string, so the printer switches bold on and off around the name,
		// marka and quantity.
		byte[] emphasizedOn = { 0x1B, 0x45, 0x01 };  // EMPHASIZED ON
		byte[] emphasizedOff = { 0x1B, 0x45, 0x00 };  // EMPHASIZED OFF

		var sb = new StringBuilder();
		sb.Append("--------------------------------\n");
		sb.Append(companyName);
		sb.Append("\n");
		sb.Append("--------------------------------\n");
		sb.Append("CRATE RECEIVE SLIP\n");
		sb.Append("--------------------------------\n");

		// The slip shows the time of printing, not the date chosen in datePicker; the time uses a
		// 12-hour clock with an AM/PM designator.
		var dt = DateTime.Now;
		sb.Append("Date   : " + dt.ToString("dd-MM-yyyy") + "\n");
		sb.Append("Time   : " + dt.ToString("hh:mm:ss tt") + "\n");

		// Customer name emphasized
		sb.Append(Encoding.ASCII.GetString(emphasizedOn));
		sb.Append($"{customerName}\n");
		sb.Append(Encoding.ASCII.GetString(emphasizedOff));

		// Area and Mobile
		sb.Append($"{area}  {mobile}\n");
		sb.Append("--------------------------------\n");

		// Marka and Quantity
		sb.Append("Marka      :  ");
		sb.Append(Encoding.ASCII.GetString(emphasizedOn));
		sb.Append($"{marka}\n");
		sb.Append(Encoding.ASCII.GetString(emphasizedOff));

		sb.Append("Receive Qty :  ");
		sb.Append(Encoding.ASCII.GetString(emphasizedOn));
		sb.Append($"{qty}\n");
		sb.Append(Encoding.ASCII.GetString(emphasizedOff));

		sb.Append("--------------------------------\n");
		sb.Append($"{narration}\n");
		sb.Append("--------------------------------\n");
		sb.Append("\n\n");

		return sb.ToString();
	}

	private async Task PrintReceiptAsync(string myReceiptData)
	{
		try
		{
			// By this point the receipt is already saved, so a failed connection or print only
			// raises an alert and the stored data stays.
			var printerService = new BluetoothPrinterService();

			// Initialize + attempt to print
			var connected = await printerService.InitializePrinterAsync();
			if (connected)
			{
				var printed = await printerService.PrintReceiptAsync(myReceiptData);
				if (!printed)
				{
					await DisplayAlert("Error", "Bluetooth print failed. Please retry.", "OK");
				}
			}
			else
			{
				await DisplayAlert("Error", "Could not connect to a suitable Bluetooth printer. Please ensure a printer is paired.", "OK");
			}
		}
		catch (Exception)
		{
			await DisplayAlert("Error", "Printing encountered an unexpected error.", "OK");
		}
	}

	private async void OnDeleteEntryClicked(object sender, EventArgs e)
	{
		// An Id of 0 is treated as a receipt that was never stored, so there is nothing to delete
		// or reverse.
		if (_editingReceipt == null || _editingReceipt.Id == 0)
		{
			return;
		}

		bool confirmed = await base.DisplayAlert("Delete", "Delete this crate receipt entry?", "Delete", "Cancel");

		if (!confirmed)
		{
			return;
		}

		// Subtracting the stored CrateBalance undoes the receipt: a receipt of 5 crates stored -5,
		// so an account balance of 12 goes back to 17 before the row is removed.
		await App.Database.QueryAsync<AccountModel>("UPDATE Account SET cratebalance = IFNULL(cratebalance, 0) - ? WHERE AccountID = ?", _editingReceipt.CrateBalance, _editingReceipt.AccountID);
		await App.Database.DeleteAsync<CrateReceiptModel>(_editingReceipt);
		await DisplayAlert("Deleted", "Crate receipt deleted.", "OK");
		await Navigation.PopAsync();
	}

	private async Task<bool> SaveCrateReceiptAsync()
	{
		if (_selectedAccount == null)
		{
			await DisplayAlert("Validation", "Please select an account.", "OK");
			return false;
		}

		if (crateTypePicker.SelectedIndex == -1)
		{
			await DisplayAlert("Validation", "Please select crate marka.", "OK");
			return false;
		}

		// TryParse accepts decimal and negative values; the parsed number feeds both CrateQty and
		// the balance change.
		if (string.IsNullOrWhiteSpace(CrateQtyEntry.Text) || !double.TryParse(CrateQtyEntry.Text, out double crateqty))
		{
			await DisplayAlert("Validation", "Please enter a valid crate quantity.", "OK");
			return false;
		}

		var crateName = crateTypePicker.SelectedItem?.ToString() ?? string.Empty;
		if (string.IsNullOrWhiteSpace(crateName) || !crateTypeMap.TryGetValue(crateName, out double cratetypeid))
		{
			await DisplayAlert("Validation", "Selected crate marka is invalid.", "OK");
			return false;
		}

		if (_editingReceipt == null)
		{
			_editingReceipt = new CrateReceiptModel();
		}
		// Reverses this receipt's previous save against its old AccountID before anything else
		// changes, so editing the quantity or the account does not count it twice; a receipt saved
		// for 5 (CrateBalance -5) adds 5 back here.
		await App.Database.QueryAsync<AccountModel>("UPDATE Account SET cratebalance = IFNULL(cratebalance, 0) - ? WHERE AccountID = ?", _editingReceipt.CrateBalance, _editingReceipt.AccountID);

		_editingReceipt.EntryDate = datePicker.Date;
		_editingReceipt.AccountName = _selectedAccount.AccountName;
		_editingReceipt.AccountID = _selectedAccount.AccountID;
		_editingReceipt.CrateTypeName = crateName;
		_editingReceipt.CrateTypeID = cratetypeid;
		_editingReceipt.CrateQty = crateqty;
		_editingReceipt.CrateRemarks = remarksEditor.Text;
		_editingReceipt.Entry = "Rec";
		// Stored negated so that the delete handler and the reversal on re-save can subtract it.
		_editingReceipt.CrateBalance = -crateqty;

		await App.Database.SaveAsync<CrateReceiptModel>(_editingReceipt);

		// The account is read again after the reversal above, so the subtraction starts from the
		// restored balance: 12 restored to 17, then a new quantity of 8 leaves 9.
		var balAccount = (await App.Database.QueryAsync<AccountModel>(
			"SELECT * FROM Account WHERE AccountID = ?", _selectedAccount.AccountID)).FirstOrDefault();
		if (balAccount != null)
		{
			balAccount.cratebalance = (balAccount.cratebalance ?? 0) - crateqty;
			await App.Database.SaveAsync<AccountModel>(balAccount);
		}
		return true;
	}
}
