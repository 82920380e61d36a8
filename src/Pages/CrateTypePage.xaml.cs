/*
 * Edits one crate type's name, saves it through App.Database, then clears the form and starts a
 * new model; another button opens the list page.
 */
using solver.mandi.shared.Models;
namespace solver.mandi.app.ui.Pages;

public partial class CrateTypePage : ContentPage
{
    CrateTypeModel item;
    public CrateTypePage(CrateTypeModel item)
    {
        InitializeComponent();
        this.item = item;
        CrateTypeNameEntry.Text = item.CrateTypeName;
    }
    public CrateTypePage() :this(new CrateTypeModel())
    {
    }
    async void OnListClicked(object sender, EventArgs e)
    {
        await this.Navigation.PushAsync(new CrateTypeListPage());
    }
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // The save button shows only when App.isStandAlone is true; null counts as false.
        SaveButton.IsVisible = App.isStandAlone ?? false;
    }
    async void OnSaveClicked(object sender, EventArgs e)
    {
        item.CrateTypeName = CrateTypeNameEntry.Text;
        await App.Database.SaveAsync(item);
        CrateTypeNameEntry.Text = String.Empty;
        await DisplayAlert("Success",
            "Marka saved successfully", "OK");
            // Swapping in a new model makes the next save act on a fresh record, not the one just
            // saved.
            item = new CrateTypeModel();
    }
}
