using SQLite;

namespace solver.mandi.shared.Models
{
    [Table("Crates")]
    public class CratesModel
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int AccountID { get; set; }
        public DateTime EntryDate { get; set; }
        public double Issued { get; set; }
        public double Received { get; set; }
        public string CrateTypeName { get; set; }
        public string Narration { get; set; }

        // Shown in the crates list: the row's crates (+ issued, − received), issued rows light red, received light green.
        public double issuereceived => Issued - Received;
        public string BoxColor => Issued != 0 ? "#FFEBEE" : "#E8F5E9";
    }
}
