/*
 * One sale line to an account, kept in the SQLite Sale table. It holds the quantity as Nug and Kg,
 * a Price for each Per unit, the sale's expense amounts and NetAmount. Unlike receipts and
 * payments, its EntryDate cannot be null.
 */
using SQLite;

namespace solver.mandi.shared.Models
{
    [Table("Sale")]
    public class SaleModel
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public DateTime EntryDate { get; set; }
        public int AccountID { get; set; }
        public string AccountName { get; set; }
        public string ItemName { get; set; }
        public double Nug { get; set; }
        public double Kg { get; set; }
        public double Price { get; set; }
        // Nug, Kg, 5 Kg, 10 Kg, 20 Kg, 40 Kg or Qntl
        public string Per { get; set; }
        // Expense amounts of this sale
        public double Commission { get; set; }
        public double MarketFees { get; set; }
        public double RDF { get; set; }
        public double BardanaPerNug { get; set; }
        public double LagaPerNug { get; set; }
        public double Exp { get; set; }
        public double NetAmount { get; set; }
    }
}
