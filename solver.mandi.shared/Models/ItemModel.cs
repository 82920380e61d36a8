using SQLite;

namespace solver.mandi.shared.Models
{
    [Table("Items")]
    public class ItemModel
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string ItemName { get; set; }
        // Commission in % of the amount; the others per sale (MarketFees, RDF) or per nug (Bardana, Laga).
        public double? Commission { get; set; }
        public double? MarketFees { get; set; }
        public double? RDF { get; set; }
        public double? Bardana { get; set; }
        public double? Laga { get; set; }
    }
}
