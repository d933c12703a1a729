/*
 * Exercises the SQLite-backed local copy of cloud files and the command journal store inside a
 * temp directory that each test instance creates and Dispose deletes recursively. CopyingCloud
 * plays the storage: a successful download is written into LocalCopy under a scope and a
 * bucket/key path, and CachedCopy reads it back. Flipping an online flag then lets CanonRead be
 * checked for fresh, stale, missing-blob and missing outcomes. Other tests reopen the same
 * database files to show that data and schema upgrades persist, and pass a directory to the store
 * opener to see its failure result.
 */
using Garvora.Core.Cache;
using Garvora.Core.Platform;
using Garvora.Core.Storage;
using Garvora.Sync;
using Microsoft.Data.Sqlite;

namespace DravaTra.Tests.Core;

public sealed class StorageLocalCopyTests : IDisposable
{
    /// <summary>
    /// Each test class instance gets its own fresh temp directory, so tests never share database
    /// files.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("copy").FullName;

    public void Dispose() => Directory.Delete(_root, true);

    /// <summary>Storage as the session wires it: the cloud, with its local copy written back on each read.</summary>
    private sealed class CopyingCloud(LocalCopy copy, string scope, Func<string, string> cloud) : IS3Storing
    {
        public async Task<string> DownloadTextAsync(string bucket, string key, CancellationToken ct)
        {
            // Makes the download finish asynchronously, as a network call would, before the cloud
            // delegate runs.
            await Task.Yield();
            // The delegate may throw; then nothing is written to the copy and the exception
            // reaches CanonRead.
            var text = cloud(key);
            // The fixed time 42 lets the stale read check FetchedAtMs exactly.
            copy.Put(scope, bucket + "/" + key, text, 42);
            return text;
        }

        /// <summary>
        /// Uses the same bucket + "/" + key composition as the write above, so offline reads find
        /// what online reads stored.
        /// </summary>
        public LocalCopyFile? CachedCopy(string bucket, string key) => copy.Get(scope, bucket + "/" + key);
    }

    [Fact]
    public async Task Canon_read_goes_to_the_cloud_and_falls_back_to_the_local_copy()
    {
        using var copy = LocalCopy.Open(new AppDataLayout(_root));
        bool online = true;
        // Online, every key returns the JSON text except gone.json, which throws
        // FileNotFoundException; offline, every key throws HttpRequestException.
        var storage = new CopyingCloud(copy, "owner1", key =>
            !online ? throw new HttpRequestException("offline")
            : key == "gone.json" ? throw new FileNotFoundException(key) : "{\"v\":1}");

        var ok = await CanonRead.ReadAsync(storage, "data", "users/o/kds-settings.json");
        Assert.Equal((CopyState.Ok, "{\"v\":1}"), (ok.State, ok.Text));
        // A not-found from the cloud is reported as MissingBlob, not answered from the local copy.
        Assert.Equal(CopyState.MissingBlob, (await CanonRead.ReadAsync(storage, "data", "gone.json")).State);

        // From here the cloud throws for every key, so results come only from what earlier reads
        // stored.
        online = false;
        var stale = await CanonRead.ReadAsync(storage, "data", "users/o/kds-settings.json");
        // The first read stored this file with time 42, so it returns Stale with that body and
        // time.
        Assert.Equal((CopyState.Stale, "{\"v\":1}", 42L), (stale.State, stale.Text, stale.FetchedAtMs));
        // never.json was never read while online, so it has no local copy and the state is
        // Missing.
        Assert.Equal(CopyState.Missing, (await CanonRead.ReadAsync(storage, "data", "never.json")).State);
    }

    [Fact]
    public void Local_copy_keeps_files_per_scope_across_reopen()
    {
        var path = Path.Combine(_root, "local-copy.db");
        // The first instance is disposed before the reopen, so the second reads what was written
        // to the file.
        using (var copy = new LocalCopy(path))
        {
            copy.Put("a", "data/x", "1", 10);
            // A second Put for the same scope and path replaces the first, so Get later returns
            // body 2 at time 20.
            copy.Put("a", "data/x", "2", 20);
            copy.Put("b", "data/x", "b", 30);
        }
        using var again = new LocalCopy(path);
        Assert.Equal(new LocalCopyFile("2", 20), again.Get("a", "data/x"));
        // Remove drops scope a's one row, while scope b's file with the same path stays.
        Assert.Equal(1, again.Remove("a"));
        Assert.Null(again.Get("a", "data/x"));
        Assert.Equal("b", again.Get("b", "data/x")?.Body);
    }

    [Fact]
    public void Command_store_migrates_an_old_journal_to_schema_2_once()
    {
        var path = Path.Combine(_root, "journal.db");
        // Pooling=False closes the file when this connection is disposed, so the store can open it
        // next.
        using (var db = new SqliteConnection($"Data Source={path};Pooling=False"))
        {
            db.Open();
            using var cmd = db.CreateCommand();
            // Builds a version-1 journal: a commands table with no account column and user_version
            // set to 1.
            cmd.CommandText = "CREATE TABLE commands (op_id TEXT PRIMARY KEY, name TEXT NOT NULL, body TEXT NOT NULL, created_at INTEGER NOT NULL, status TEXT NOT NULL DEFAULT 'pending'); PRAGMA user_version = 1;";
            cmd.ExecuteNonQuery();
        }
        var first = PreparedStore.OpenSqlite(path);
        using (var store = Assert.IsType<SqliteCommandStore>(first.Store))
        {
            // The first open reports schema 1, yet the account column exists once it returns.
            Assert.Equal(1, store.OpenedSchema);
            using var cmd = store.Connection.CreateCommand();
            cmd.CommandText = "SELECT COUNT(*) FROM pragma_table_info('commands') WHERE name = 'account';";
            Assert.Equal(1L, cmd.ExecuteScalar());
        }
        // A second open reports schema 2, so the upgrade is not run again.
        using var reopened = new SqliteCommandStore(path);
        Assert.Equal(2, reopened.OpenedSchema);

        Directory.CreateDirectory(Path.Combine(_root, "blocked"));
        // A directory can't be opened as a database, so OpenSqlite returns a result with no store
        // and an error instead of throwing.
        var failed = PreparedStore.OpenSqlite(Path.Combine(_root, "blocked"));
        Assert.Null(failed.Store);
        Assert.NotNull(failed.Error);
    }
}
