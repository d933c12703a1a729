using Microsoft.Data.Sqlite;

namespace Garvora.Core.Platform;

/// <summary>One file of the local copy: its text and when it was fetched (Unix ms).</summary>
public sealed record LocalCopyFile(string Body, long FetchedAtMs);

/// <summary>
/// The local copy of cloud files (menu, settings, staff, ...), one SQLite file under the
/// app-data root. Files are kept per identity scope (cloud, owner, person), so one person never
/// reads another's copy; the name is <c>bucket/key</c>.
/// </summary>
public sealed class LocalCopy : IDisposable
{
    private readonly SqliteConnection _db;
    private readonly object _lock = new();

    public LocalCopy(string path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        _db = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Pooling = false }.ToString());
        _db.Open();
        Exec("CREATE TABLE IF NOT EXISTS files (scope TEXT NOT NULL, name TEXT NOT NULL, body TEXT NOT NULL, fetched_at INTEGER NOT NULL, PRIMARY KEY (scope, name));");
    }

    /// <summary>Opens <c>local-copy.db</c> under the layout's root.</summary>
    public static LocalCopy Open(AppDataLayout layout) => new(Path.Combine(layout.Root, "local-copy.db"));

    public LocalCopyFile? Get(string scope, string name)
    {
        lock (_lock)
        {
            using var cmd = Command("SELECT body, fetched_at FROM files WHERE scope = $s AND name = $n;", scope, name);
            using var r = cmd.ExecuteReader();
            return r.Read() ? new LocalCopyFile(r.GetString(0), r.GetInt64(1)) : null;
        }
    }

    /// <summary>Writes back a file just read from the cloud.</summary>
    public void Put(string scope, string name, string body, long fetchedAtMs)
    {
        lock (_lock)
        {
            using var cmd = Command("INSERT INTO files (scope, name, body, fetched_at) VALUES ($s, $n, $b, $t) ON CONFLICT(scope, name) DO UPDATE SET body = excluded.body, fetched_at = excluded.fetched_at;", scope, name);
            cmd.Parameters.AddWithValue("$b", body);
            cmd.Parameters.AddWithValue("$t", fetchedAtMs);
            cmd.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// The kept file of <paramref name="name"/> in <paramref name="scope"/> without the network; null when none is kept or
    /// the name does not belong to <paramref name="domain"/>.
    /// </summary>
    public Garvora.Platform.Paths.CopySnapshot? Peek(string scope, string domain, string name) =>
        Garvora.Platform.Paths.CopyDomains.Classify(name)?.Domain == domain && Get(scope, name) is { } f
            ? new Garvora.Platform.Paths.CopySnapshot(f.Body, f.FetchedAtMs)
            : null;

    /// <summary>The scopes kept, each with the newest fetch time of its files (Unix ms).</summary>
    public IReadOnlyList<(string Scope, long NewestMs)> Scopes()
    {
        lock (_lock)
        {
            using var cmd = _db.CreateCommand();
            cmd.CommandText = "SELECT scope, MAX(fetched_at) FROM files GROUP BY scope;";
            using var r = cmd.ExecuteReader();
            var list = new List<(string, long)>();
            while (r.Read()) list.Add((r.GetString(0), r.GetInt64(1)));
            return list;
        }
    }

    /// <summary>Drops one file, or the whole scope when <paramref name="name"/> is null.</summary>
    public int Remove(string scope, string? name = null)
    {
        lock (_lock)
        {
            using var cmd = name is null
                ? Command("DELETE FROM files WHERE scope = $s;", scope, null)
                : Command("DELETE FROM files WHERE scope = $s AND name = $n;", scope, name);
            return cmd.ExecuteNonQuery();
        }
    }

    private SqliteCommand Command(string sql, string scope, string? name)
    {
        var cmd = _db.CreateCommand();
        cmd.CommandText = sql;
        cmd.Parameters.AddWithValue("$s", scope);
        if (name is not null) cmd.Parameters.AddWithValue("$n", name);
        return cmd;
    }

    private void Exec(string sql)
    {
        using var cmd = _db.CreateCommand();
        cmd.CommandText = sql;
        cmd.ExecuteNonQuery();
    }

    public void Dispose()
    {
        lock (_lock) _db.Dispose();
    }
}
