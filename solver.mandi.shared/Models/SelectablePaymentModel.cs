namespace solver.mandi.shared.Models
{
    // A row of the payment book.
    public class SelectablePaymentModel
    {
        public PaymentModel Payment { get; set; }
    }
}
