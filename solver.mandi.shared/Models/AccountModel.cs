using SQLite;

namespace solver.mandi.shared.Models
{
    [Table("Account")]
    public class AccountModel
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        // The PC's account number; DatabaseServices.SaveAsync gives a customer made in the app the next free one.
        public int AccountID { get; set; }
        public string AccountName { get; set; }
        public string Phone { get; set; }
        public string area { get; set; }
        public double? areasrno { get; set; }
        public string City { get; set; }
        public string AccountsGroupName { get; set; }
        // Opening balances: ledger Dr positive, Cr negative; crates Lene positive, Dene negative.
        public double? ledgerbalance { get; set; }
        public double? cratebalance { get; set; }
        public double? ledgerclosingbalance { get; set; }
        public double? crateclosingbalance { get; set; }

        // Shown in lists: until a ledger row sets the closing balance, the opening one stands.
        private double LedgerBalance => ledgerclosingbalance ?? ledgerbalance ?? 0;
        public string AreaCity => string.Join(", ", new[] { area, City }.Where(s => !string.IsNullOrWhiteSpace(s)));
        public string Description => AreaCity;
        public string LedgerLabel => LedgerBalance >= 0 ? "Dr." : "Cr.";
        public string LedgerValueFormatted => $"₹{Math.Abs(LedgerBalance):N2}";
        public string LedgerBalanceDisplay => $"{Math.Abs(LedgerBalance):N2} {LedgerLabel}";
        public string LedgerColorHex => LedgerBalance >= 0 ? "#E53935" : "#43A047";
    }
}
