namespace Garvora.Core.Cache;

/// <summary>
/// The command journal's store as opened before the window: the store, or the error that kept it
/// from opening (the register then works without a journal).
/// </summary>
public sealed record PreparedStore(object? Store, Exception? Error)
{
    /// <summary>Opens the SQLite journal at <paramref name="path"/>; a failure is kept, not thrown.</summary>
    public static PreparedStore OpenSqlite(string path)
    {
        try { return new PreparedStore(new SqliteCommandStore(path), null); }
        catch (Exception ex) when (ex is not OperationCanceledException) { return new PreparedStore(null, ex); }
    }
}
