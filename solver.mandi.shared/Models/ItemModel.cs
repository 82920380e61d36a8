using SQLite;

namespace solver.mandi.shared.Models
{
    [Table("Items")]
    public class ItemModel
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string ItemName { get; set; }
        // Commission, MarketFees and RDF in % of the amount; Bardana and Laga per nug.
        public double? Commission { get; set; }
        public double? MarketFees { get; set; }
        public double? RDF { get; set; }
        public double? Bardana { get; set; }
        public double? Laga { get; set; }
    }
}
