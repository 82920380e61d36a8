using solver.mandi.app.ui.Database;
using solver.mandi.app.ui.Models;
using solver.mandi.app.ui.Services;
using Microsoft.Maui.Controls;

namespace solver.mandi.app.ui.Pages
{
    public partial class SaleRegisterPage : ContentPage
    {
        public SaleRegisterPage()
        {
            InitializeComponent();
            _vm = new SaleRegisterViewModel();
            BindingContext = _vm;
            Loaded += OnSaleLoaded;
        }

        void OnSaleLoaded(object? sender, EventArgs e)
        {
            _vm.LoadDataCommand.Execute(null);
        }
    }
}
