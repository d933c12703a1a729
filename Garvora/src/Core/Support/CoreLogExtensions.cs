/*
 * Extension helpers that call ICoreLog.Write with a fixed level, so callers pass only the
 * category, the message and, for warnings and errors, an optional exception.
 */
namespace Garvora.Core.Support;

/// <summary>Короткие вызовы журнала по уровням.</summary>
public static class CoreLogExtensions
{
    public static void Info(this ICoreLog log, string category, string message) =>
        log.Write(CoreLogLevel.Info, category, message);

    public static void Warn(this ICoreLog log, string category, string message, Exception? error = null) =>
        log.Write(CoreLogLevel.Warn, category, message, error);

    public static void Error(this ICoreLog log, string category, string message, Exception? error = null) =>
        log.Write(CoreLogLevel.Error, category, message, error);
}
