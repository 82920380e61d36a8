using solver.mandi.shared.Models;

namespace solver.mandi.app.ui.Models
{
    // A row of the receipt book.
    public class SelectableReceiptModel
    {
        public ReceiptModel Receipt { get; set; }
    }
}
