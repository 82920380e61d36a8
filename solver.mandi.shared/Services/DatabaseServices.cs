using SQLite;
using solver.mandi.shared.Models;

namespace solver.mandi.shared.Services
{
    public class DatabaseServices
    {
        private readonly SQLiteAsyncConnection _db;

        public DatabaseServices(string path)
        {
            _db = new SQLiteAsyncConnection(path);
            _db.CreateTablesAsync(CreateFlags.None,
                typeof(AccountModel), typeof(SaleModel), typeof(ReceiptModel), typeof(PaymentModel),
                typeof(CrateReceiptModel), typeof(CrateTypeModel), typeof(ItemModel), typeof(SettingsModel),
                typeof(UserModel), typeof(CratesModel), typeof(CustomerLedgerModel)).Wait();
        }

        public Task<List<T>> GetAllAsync<T>() where T : new() => _db.Table<T>().ToListAsync();

        // Updates the row with the item's key; when there is none, inserts it. Returns the rows written.
        public async Task<int> SaveAsync<T>(T item)
        {
            // Accounts and crate types made in the app get the next free id; the PC's keep theirs.
            if (item is AccountModel account && account.AccountID == 0)
                account.AccountID = await _db.ExecuteScalarAsync<int>("SELECT IFNULL(MAX(AccountID), 0) + 1 FROM Account");
            if (item is CrateTypeModel crateType && crateType.CrateTypeID == 0)
                crateType.CrateTypeID = await _db.ExecuteScalarAsync<int>("SELECT IFNULL(MAX(CrateTypeID), 0) + 1 FROM CrateType");

            int rows = await _db.UpdateAsync(item);
            return rows > 0 ? rows : await _db.InsertAsync(item);
        }

        public Task<int> InsertAllAsync(System.Collections.IEnumerable items) => _db.InsertAllAsync(items);

        public Task<int> DeleteAsync<T>(T item) => _db.DeleteAsync(item);

        // tableName is one of the table names the pages name, never user input.
        public Task<int> DeleteAllAsync(string tableName) => _db.ExecuteAsync($"DELETE FROM [{tableName}]");

        public Task<List<T>> QueryAsync<T>(string sql, params object[] args) where T : new() => _db.QueryAsync<T>(sql, args);

        // Closing = opening ledgerbalance + Σ dr − Σ cr of the account's ledger rows (dr and cr are text).
        public async Task UpdateLedgerClosingBalanceAsync(int accountId)
        {
            var ledgers = await _db.Table<CustomerLedgerModel>().Where(l => l.AccountID == accountId).ToListAsync();
            double drTotal = ledgers.Sum(e => double.TryParse(e.dr, out double v) ? v : 0);
            double crTotal = ledgers.Sum(e => double.TryParse(e.cr, out double v) ? v : 0);

            var accounts = await _db.Table<AccountModel>().Where(a => a.AccountID == accountId).ToListAsync();
            foreach (var account in accounts)
            {
                account.ledgerclosingbalance = (account.ledgerbalance ?? 0) + drTotal - crTotal;
                await _db.UpdateAsync(account);
            }
        }
    }
}
