using System.Collections.Specialized;
using solver.mandi.app.ui.Converters;
using solver.mandi.app.ui.Generated;
using solver.mandi.app.ui.NagButtons;
using solver.mandi.app.ui.ViewModels;
using solver.mandi.shared.Model;

namespace solver.mandi.app.ui.Pages;

public partial class CustomerLedger : ContentPage
{
    private readonly CustomerLedgerViewModel _viewModel;

    public CustomerLedger(CustomerLedgerViewModel viewModel)
    {
        // The binding context is set before InitializeComponent so the bindings built from the
        // XAML resolve against the view model from the start.
        BindingContext = viewModel;
        _viewModel = viewModel;
        this.RegisterForXamlTraceability<CustomerLedger>();
        InitializeComponent();

        if (_viewModel is IPresentationModelHost host)
            host.Model = this;

        _viewModel.Accounts.CollectionChanged += OnAccountsChanged;
    }

    public static int[] GetMandatoryShellItems() => new[] { 4 };

    private void OnAccountsChanged(object? sender,
        NotifyCollectionChangedEventArgs e)
    {
        this.RefreshBoundDataGrid();
        ReflectMutationStateOnNagButtonHost();
    }

    /// <summary>
    /// Writes the current account count into the first <see cref="Label"/>
    /// found in <see cref="ContentPage.Content"/>. No-op when none is found.
    /// </summary>
    private void ReflectMutationStateOnNagButtonHost()
    {
        if (_viewModel is null) return;
        if (Content is not View rootView) return;

        var label = FindFirstLabel(rootView, maxDepth: 16);
        if (label is null) return;

        label.Text = BuildMutationStateText();
    }

    private static Label? FindFirstLabel(View node, int maxDepth)
    {
        // Stops the search once maxDepth levels are used, so with maxDepth 1 only the node itself
        // is tested.
        if (maxDepth <= 0) return null;
        if (node is Label lbl) return lbl;
        if (node is Layout layout)
        {
            foreach (var child in layout.Children)
            {
                if (child is not View cv) continue;
                // Children are searched depth-first in order, and the first label found wins.
                var hit = FindFirstLabel(cv, maxDepth - 1);
                if (hit is not null) return hit;
            }
        }
        return null;
    }

    private string BuildMutationStateText()
    {
        var spec = CustomerCardUiSpec.Resolve(_viewModel!);
        // With 3 accounts and a cap of 5, the count part reads "3/5".
        return new string($"§22.K CustomerLedger.Accounts.Count={_viewModel!.Accounts.Count}/{spec.VisibleAccountCap}");
    }
}
