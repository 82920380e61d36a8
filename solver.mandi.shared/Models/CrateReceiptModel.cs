using SQLite;

namespace solver.mandi.shared.Models
{
    [Table("CrateReceipt")]
    public class CrateReceiptModel
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public DateTime? EntryDate { get; set; }
        public int AccountID { get; set; }
        public string AccountName { get; set; }
        public double CrateTypeID { get; set; }
        public string CrateTypeName { get; set; }
        public double CrateQty { get; set; }
        public string CrateRemarks { get; set; }
        // "Isu" (issued) or "Rec" (received)
        public string Entry { get; set; }
        // Change to the account's crate balance: +qty issued, -qty received
        public double CrateBalance { get; set; }
    }
}
