/*
 * Offers two activation paths; each button stores the choice in the shared App.isStandAlone flag,
 * then pushes the matching page onto the navigation stack.
 */
using solver.mandi.app.ui.Pages;
using Application = Microsoft.Maui.Controls.Application;
using System.Diagnostics.CodeAnalysis;
namespace solver.mandi.app.ui.Pages;

#pragma warning disable IDE1006
public partial class ActivationOptionPage : ContentPage
#pragma warning restore IDE1006
{
	public ActivationOptionPage()
	{
		InitializeComponent();
    }
	private async void OnIntegrateClicked(object? sender, EventArgs e)
	{
        // The flag is set before the push, so it already holds the choice when the new page opens.
        App.isStandAlone = false;
        await Navigation.PushAsync(new LicensePage());
    }
    private async void OnStandaloneClicked(object? sender, EventArgs e)
    {
        App.isStandAlone = true;
        await Navigation.PushAsync(new StandaloneActivationPage());
    }
}
