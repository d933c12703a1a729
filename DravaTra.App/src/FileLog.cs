/*
 * Implements the core log interface by appending one timestamped line per entry to a single file,
 * with a lock so concurrent writers never interleave lines.
 */
using System.Threading;

namespace DravaTra.App;

public sealed class FileLog : Garvora.Core.Support.ICoreLog
{
    private readonly string path;
    private readonly Lock _lock = new();

    public FileLog(string path)
    {
        this.path = path;
    }

    public void Write(Garvora.Core.Support.CoreLogLevel level, string category, string message, Exception? error = null)
    {
        var line = $"{DateTimeOffset.Now:O} {level} [{category}] {message}{(error is null ? "" : " — " + error.GetType().Name + ": " + error.Message)}{Environment.NewLine}";
        lock (_lock)
        {
            // An IOException drops the entry instead of reaching the caller.
            try { File.AppendAllText(path, line); } catch (IOException) { }
        }
    }
}
