namespace Garvora.Core.Support;

/// <summary>Уровень строки журнала.</summary>
public enum CoreLogLevel
{
    Info,
    Warn,
    Error,
}
