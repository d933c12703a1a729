using Garvora.Auth.Storage;
using Microsoft.Data.Sqlite;

namespace Garvora.Sync;

/// <summary>
/// The receipts registry of a location as the cloud publishes it: one SQLite file per location
/// (<c>users/{owner}/locations/{location}/receipts.sqlite</c>) with a table
/// <c>receipts(id, location_id, issued_at, doc)</c>, <c>doc</c> being the receipt's JSON. A fetched
/// file is kept in the person's cache as <c>receipts-db/{location}.db</c> and read from there.
/// </summary>
public static class SqliteReceiptsDb
{
    private static readonly byte[] Header = "SQLite format 3\0"u8.ToArray();

    public static string KeyOf(string ownerId, string locationId) => $"users/{ownerId}/locations/{locationId}/receipts.sqlite";

    /// <summary>Stores the downloaded file in the cache (replacing the last one whole) and opens it; throws <see cref="InvalidDataException"/> for bytes that are no SQLite file.</summary>
    public static IReceiptsDb FromBytes(byte[] bytes, string cacheDir, string locationId)
    {
        if (bytes.Length < Header.Length || !bytes.AsSpan(0, Header.Length).SequenceEqual(Header))
            throw new InvalidDataException("the receipts registry is not an SQLite file");
        var dir = Path.Combine(cacheDir, "receipts-db");
        Directory.CreateDirectory(dir);
        var path = Path.Combine(dir, string.Concat(locationId.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c)) + ".db");
        var temp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
        File.WriteAllBytes(temp, bytes);
        SqliteConnection.ClearAllPools();
        File.Move(temp, path, overwrite: true);
        return Open(path);
    }

    /// <summary>Opens a cached registry file read-only.</summary>
    public static IReceiptsDb Open(string path)
    {
        var db = new SqliteConnection(new SqliteConnectionStringBuilder
        {
            DataSource = path, Mode = SqliteOpenMode.ReadOnly, Pooling = false,
        }.ToString());
        db.Open();
        return new Db(db);
    }

    private sealed class Db(SqliteConnection db) : IReceiptsDb
    {
        public IEnumerable<string> ReceiptDocs(string locationId)
        {
            using var cmd = db.CreateCommand();
            cmd.CommandText = "SELECT doc FROM receipts WHERE location_id = $loc ORDER BY issued_at DESC, id DESC;";
            cmd.Parameters.AddWithValue("$loc", locationId);
            using var r = cmd.ExecuteReader();
            var docs = new List<string>();
            while (r.Read())
                if (!r.IsDBNull(0)) docs.Add(r.GetString(0));
            return docs;
        }

        public void Dispose() => db.Dispose();
    }
}
