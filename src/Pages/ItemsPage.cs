/*
 * Lets the user enter or edit one item's name and five charge values, then store it in the app
 * database. The constructor fills the entries from the given model only when it has a name. Saving
 * parses the entries back into that model and stores it. It then clears the form and starts a
 * fresh model.
 */
using Microsoft.Maui.Controls;
using solver.mandi.app.ui.Services;
using solver.mandi.shared.Models;

namespace solver.mandi.app.ui.Pages;

public partial class ItemsPage : ContentPage
{
    private ItemModel item;
    public ItemsPage(ItemModel item)
    {
        InitializeComponent();
        this.item = item;
        // A null or blank name leaves every entry empty.
        if(!string.IsNullOrWhiteSpace(item.ItemName))
        {            
            ItemNameEntry.Text = item.ItemName;
            // A null charge shows as 0.00, because "N2" formats to two decimals with group
            // separators.
            CommissionEntry.Text = item.Commission.GetValueOrDefault().ToString("N2");
            MarketFeesEntry.Text = item.MarketFees.GetValueOrDefault().ToString("N2");
            RDFEntry.Text = item.RDF.GetValueOrDefault().ToString("N2");
            BardanaEntry.Text = item.Bardana.GetValueOrDefault().ToString("N2");
            LabourEntry.Text = item.Laga.GetValueOrDefault().ToString("N2");
        }
    }
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // A null flag hides Save, the same as false.
        SaveButton.IsVisible = App.isStandAlone ?? false;
    }
    public ItemsPage():this(new ItemModel())
    {
    }

    private async void OnListClicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new ItemListPage());
    }
    private async void OnSaveClicked(object sender, EventArgs e)
    {
        item.ItemName = ItemNameEntry.Text;
        // Text that fails to parse, including empty text, is stored as 0.
        item.Commission = double.TryParse(CommissionEntry.Text, out double commission) ? commission : 0;
        item.MarketFees = double.TryParse(MarketFeesEntry.Text, out double marketFees) ? marketFees : 0;
        item.RDF = double.TryParse(RDFEntry.Text, out double rdf) ? rdf : 0;
        item.Bardana = double.TryParse(BardanaEntry.Text, out double bardana) ? bardana : 0;
        item.Laga = double.TryParse(LabourEntry.Text, out double labour) ? labour : 0;
        await App.Database.SaveAsync(item);
        ItemNameEntry.Text = string.Empty;
        CommissionEntry.Text = string.Empty;
        MarketFeesEntry.Text = string.Empty;
        RDFEntry.Text = string.Empty;
        BardanaEntry.Text = string.Empty;
        LabourEntry.Text = string.Empty;
        await DisplayAlert("Success", "Item saved successfully", "OK");
        // Replacing the model means later edits never touch the object just saved.
        item = new ItemModel();
    }
}
