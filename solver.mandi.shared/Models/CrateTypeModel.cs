using SQLite;

namespace solver.mandi.shared.Models
{
    [Table("CrateType")]
    public class CrateTypeModel
    {
        // The PC's id; DatabaseServices.SaveAsync gives a type made in the app the next free one.
        [PrimaryKey]
        public int CrateTypeID { get; set; }
        public string CrateTypeName { get; set; }
    }
}
