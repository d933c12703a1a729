using System.Diagnostics;
using Microsoft.Data.Sqlite;

namespace Garvora.Core.Cache;

/// <summary>
/// SQLite file of the sync command journal (schema 2). Opening reads the file's schema version
/// (<c>user_version</c>; 0 for a new file) and migrates it to 2, timing the migration.
/// </summary>
public sealed class SqliteCommandStore : IDisposable
{
    public const int Schema = 2;
    private readonly SqliteConnection _db;

    public SqliteCommandStore(string path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        _db = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Pooling = false }.ToString());
        _db.Open();
        OpenedSchema = Convert.ToInt32(Run("PRAGMA user_version;", scalar: true));
        var clock = Stopwatch.StartNew();
        if (OpenedSchema < Schema) Migrate();
        MigrateMs = clock.ElapsedMilliseconds;
    }

    /// <summary>Schema version found on open (2 when nothing had to be migrated).</summary>
    public int OpenedSchema { get; }

    public long MigrateMs { get; }

    /// <summary>The open connection, for the journal's own statements.</summary>
    public SqliteConnection Connection => _db;

    private void Migrate()
    {
        using var tx = _db.BeginTransaction();
        Run("""
            CREATE TABLE IF NOT EXISTS commands (
              op_id TEXT PRIMARY KEY, name TEXT NOT NULL, body TEXT NOT NULL,
              created_at INTEGER NOT NULL, status TEXT NOT NULL DEFAULT 'pending');
            """, tx: tx);
        // Schema 1 had no account column: old rows keep a null account.
        var hasAccount = Convert.ToInt64(Run("SELECT COUNT(*) FROM pragma_table_info('commands') WHERE name = 'account';", scalar: true, tx: tx)) > 0;
        if (!hasAccount) Run("ALTER TABLE commands ADD COLUMN account TEXT;", tx: tx);
        Run("CREATE INDEX IF NOT EXISTS commands_status ON commands(status, created_at);", tx: tx);
        Run($"PRAGMA user_version = {Schema};", tx: tx);
        tx.Commit();
    }

    private object? Run(string sql, bool scalar = false, SqliteTransaction? tx = null)
    {
        using var cmd = _db.CreateCommand();
        cmd.CommandText = sql;
        cmd.Transaction = tx;
        return scalar ? cmd.ExecuteScalar() : cmd.ExecuteNonQuery();
    }

    public void Dispose() => _db.Dispose();
}
