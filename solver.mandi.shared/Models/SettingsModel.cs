/*
 * The company's saved setup, kept in the SQLite settings table. It holds LicNo, PartnerCode,
 * company details, the activation and stand-alone flags, a url, and the SecurityEnabled switch
 * with its PinCode.
 */
using SQLite;

namespace solver.mandi.shared.Models
{
    [Table("settings")]
    public class SettingsModel
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string LicNo { get; set; }
        public string PartnerCode { get; set; }
        public string CompanyName { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string MobileNumber { get; set; }
        public string NatureOfBusiness { get; set; }
        public bool IsActivated { get; set; }
        public bool IsStandAlone { get; set; }
        public string url { get; set; }
        public bool SecurityEnabled { get; set; }
        public string PinCode { get; set; }
    }
}
