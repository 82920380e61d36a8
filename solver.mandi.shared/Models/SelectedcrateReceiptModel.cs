namespace solver.mandi.shared.Models
{
    // A row of the crate issue and crate receipt lists.
    public class SelectedcrateReceiptModel
    {
        public CrateReceiptModel CrateReceipt { get; set; }
    }
}
