/*
 * A receipt from an account, kept in the SQLite Receipt table; Id stays 0 until SaveAsync's first
 * insert.
 */
using SQLite;

namespace solver.mandi.shared.Models
{
    [Table("Receipt")]
    public class ReceiptModel
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public DateTime? EntryDate { get; set; }
        public int AccountID { get; set; }
        public string AccountName { get; set; }
        public double Amount { get; set; }
        public string ShortNarration { get; set; }
    }
}
