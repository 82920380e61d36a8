/*
 * A login user kept in the SQLite Users table, with its Username and Password1.
 */
using SQLite;

namespace solver.mandi.shared.Models
{
    [Table("Users")]
    public class UserModel
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Username { get; set; }
        public string Password1 { get; set; }
    }
}
