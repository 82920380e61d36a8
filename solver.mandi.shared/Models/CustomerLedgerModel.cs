using SQLite;

namespace solver.mandi.shared.Models
{
    [Table("CustomerLedger")]
    public class CustomerLedgerModel
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public DateTime? EntryDate { get; set; }
        public int AccountID { get; set; }
        public string AccountName { get; set; }
        public string ShortNarration { get; set; }
        // "Sale", "Receipt", "Payment"
        public string particulars { get; set; }
        public string dr { get; set; }
        public string cr { get; set; }
        // Id of the Sale, Receipt or Payment row this entry belongs to
        public int MainID { get; set; }

        // Shown in the ledger: the row's amount on its side, red for Dr, green for Cr.
        private double DrAmount => double.TryParse(dr, out double v) ? v : 0;
        private double CrAmount => double.TryParse(cr, out double v) ? v : 0;
        public string Amt => DrAmount != 0 ? $"{DrAmount:N2} Dr." : $"{CrAmount:N2} Cr.";
        public string RowBorderColor => DrAmount != 0 ? "#E53935" : "#43A047";
    }
}
