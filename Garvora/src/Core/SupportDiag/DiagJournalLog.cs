/*
 * Passes each write to the wrapped log first, then copies it into the diagnostic journal with a
 * text level.
 */
using Garvora.Core.Support;

namespace Garvora.Core.SupportDiag;

/// <summary>Журнал приложения, который дублирует каждую строку в <see cref="DiagJournal"/>.</summary>
public sealed class DiagJournalLog(ICoreLog inner) : ICoreLog
{
    /// <inheritdoc/>
    public void Write(CoreLogLevel level, string category, string message, Exception? error = null)
    {
        inner.Write(level, category, message, error);
        // Any level other than Info or Warn becomes error, and an exception adds its type name and
        // message.
        DiagJournal.Log(category, level switch { CoreLogLevel.Info => "info", CoreLogLevel.Warn => "warn", _ => "error" },
            error is null ? message : $"{message} — {error.GetType().Name}: {error.Message}");
    }
}
