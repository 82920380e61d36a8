/*
 * Shows one customer account in entry fields and writes edits back to the app database. The main
 * constructor fills the controls from the account, splitting each signed balance into a magnitude
 * and a picker index. On save, required fields are checked, a demo limit is enforced past five
 * accounts, and the fields are copied back with the pickers restoring each sign. The account is
 * then saved, its opening-balance ledger rows are deleted and its closing balance is recomputed.
 */
using solver.mandi.shared.Models;
using solver.mandi.shared.Services;
using System.Net.Sockets;

namespace solver.mandi.app.ui.Pages;

public partial class CustomerPage : ContentPage
{
    private AccountModel Customer;
    public CustomerPage(AccountModel customer)
    {
        InitializeComponent();

        Customer = customer;
        accountNameEntry.Text = customer.AccountName;
        mobileEntry.Text = customer.Phone;
        areaEntry.Text = customer.area;
        areasrnoEntry.Text = customer.areasrno?.ToString();                
        cityEntry.Text = customer.City;       
        accountsGroupNameEntry.Text = customer.AccountsGroupName;                
        // Only the magnitude is shown and the sign goes to the picker, so -250 displays as 250
        // with index 1; a null balance leaves the field empty.
        balanceEntry.Text = customer.ledgerbalance is double ledger ? Math.Abs(ledger).ToString() : null;
        // A null balance makes this comparison false, so the picker gets index 1.
        drCrPicker.SelectedIndex = (customer.ledgerbalance >= 0 ? 0 : 1);
        crateBalanceEntry.Text = customer.cratebalance is double crates ? Math.Abs(crates).ToString() : null;
        CrateBalPicker.SelectedIndex = (customer.cratebalance >= 0 ? 0 : 1);
    }

    /// <summary>
    /// The chained constructor sets both pickers to index 1 for the new account's null balances, so
    /// they are reset to 0 here.
    /// </summary>
    public CustomerPage() : this(new AccountModel())
    {
        drCrPicker.SelectedIndex = 0;
        CrateBalPicker.SelectedIndex = 0;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // The Save button is shown only when App.isStandAlone equals true.
        Save.IsVisible = App.isStandAlone == true;
    }  
    

    async void OnListClicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new CustomerListPage());
    }

    async void OnSaveClicked(object sender, EventArgs e)
    {
        if (string.IsNullOrWhiteSpace(accountsGroupNameEntry.Text) || string.IsNullOrWhiteSpace(mobileEntry.Text) || string.IsNullOrWhiteSpace(balanceEntry.Text) || drCrPicker.SelectedItem == null)
        {
            await DisplayAlert("Missing Info", "Please fill all required fields.", "OK");
            return;
        }

        // The count includes the account being edited, so once five exist, every save needs a
        // settings row whose LicNo is not "DEMO".
        var customersCount = (await App.Database.GetAllAsync<AccountModel>()).Count;
        if (customersCount >= 5)
        {
            var license = (await App.Database.GetAllAsync<SettingsModel>()).FirstOrDefault();
            if (license == null || license.LicNo == "DEMO")
            {
                await DisplayAlert("Demo Period Completed", "Register Your App Now.", "OK");
                await Navigation.PushAsync(new CompanyLicensePage());
                return;
            }
        }

        Customer.AccountName = accountNameEntry.Text;
        Customer.Phone = mobileEntry.Text;
        Customer.area = areaEntry.Text;
        // A failed parse leaves 0, so a blank serial is stored as 0 rather than null.
        double.TryParse(areasrnoEntry.Text, out double areaSerialNo);
        Customer.areasrno = areaSerialNo;
        Customer.City = cityEntry.Text;
        Customer.AccountsGroupName = accountsGroupNameEntry.Text;

        // Entering 250 with "Cr" selected stores -250; text that does not parse stores 0.
        double.TryParse(balanceEntry.Text, out double balance);
        if (drCrPicker.SelectedItem?.ToString() == "Dr")
        {
            Customer.ledgerbalance = balance; //Always Dr that means positive
        }
        else
        {
            Customer.ledgerbalance = -balance; //Always Cr that means negative
        }

        double.TryParse(crateBalanceEntry.Text, out double crateBalance);
        // Any selection other than "Lene" stores the crate count as negative.
        if (CrateBalPicker.SelectedItem?.ToString() == "Lene")
        {
            Customer.cratebalance = crateBalance; //Always +Ve that means we have to take
        }
        else
        {
            Customer.cratebalance = -crateBalance; //Always -Ve that means we have to give
        }
                

        int savedRows = await App.Database.SaveAsync(Customer);
        if (savedRows > 0)
        {
            // Opening-balance rows are matched by this account's Id, while the closing balance is
            // recomputed by AccountID.
            await App.Database.QueryAsync<CustomerLedgerModel>("DELETE FROM CustomerLedger WHERE particulars='Op. Bal' and MainID = ?", Customer.Id);
            await App.Database.UpdateLedgerClosingBalanceAsync(Customer.AccountID);
            await DisplayAlert("Saved", $"Customer '{Customer.AccountName}' saved successfully!", "OK");
            await Navigation.PopAsync();
        }
        else
        {
            await DisplayAlert("Not Saved", $"Customer was not saved to database.", "OK");
        }
    }
}
