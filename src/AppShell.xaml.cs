/*
 * Builds the main shell and registers two routes so those pages can be navigated to by name.
 */
using solver.mandi.app.ui.Pages;
using Microsoft.Maui.Controls;

namespace solver.mandi.app.ui
{
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            InitializeComponent();

            Routing.RegisterRoute("ActivateSubscription", typeof(ActivateSubscriptionPage));
            Routing.RegisterRoute("MandiRatesPage", typeof(MandiRatesPage));
        }
    }
}
