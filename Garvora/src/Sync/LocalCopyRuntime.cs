using Garvora.Core.Platform;
using Garvora.Core.Support;
using Garvora.UI.Localization;
using Garvora.UI.Strings;
using Microsoft.Data.Sqlite;

namespace Garvora.Sync;

/// <summary>Opens the local copy of cloud files for the session.</summary>
public static class LocalCopyRuntime
{
    /// <summary>The session's port to <paramref name="copy"/>: reads and writes in the scope of the person the view names.</summary>
    public static SessionLocalCopy Port(LocalCopy copy, PosSessionView view, ICoreLog? log) => new(copy, view, log);

    /// <summary>
    /// The local copy under the layout's root. A file that SQLite cannot open (damaged, or not a
    /// database) is moved aside as <c>local-copy.db.broken-{time}</c> and a fresh copy started, so
    /// a broken cache never stops the register: it only refills from the cloud.
    /// </summary>
    public static LocalCopy Open(AppDataLayout layout, Func<DateTimeOffset>? clock, ICoreLog? log)
    {
        var path = Path.Combine(layout.Root, "local-copy.db");
        try
        {
            return new LocalCopy(path);
        }
        catch (SqliteException e)
        {
            var stamp = (clock ?? (() => DateTimeOffset.UtcNow))().ToUnixTimeMilliseconds();
            var aside = $"{path}.broken-{stamp}";
            // The failed open left its native handle to the finalizer; release it so the file can move.
            SqliteConnection.ClearAllPools();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            File.Move(path, aside, overwrite: true);
            log?.Warn("local-copy", $"локальная копия повреждена, отложена в {Path.GetFileName(aside)}", e);
            return new LocalCopy(path);
        }
    }
}
