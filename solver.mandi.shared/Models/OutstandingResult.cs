namespace solver.mandi.shared.Models
{
    // A row of the crate balance list: Balance is crates Lene (positive) or Dene (negative).
    public class OutstandingResult
    {
        public string AccountName { get; set; }
        public double Balance { get; set; }

        public string BalanceDisplay => $"{Math.Abs(Balance):N0}";
        public string BalanceLabel => Balance >= 0 ? "Lene" : "Dene";
        public string BalanceColorHex => Balance >= 0 ? "#E53935" : "#43A047";
    }
}
