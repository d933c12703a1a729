namespace Garvora.Core.Support;

/// <summary>Журнал приложения: одна строка на событие с уровнем, разделом и необязательным исключением.</summary>
public interface ICoreLog
{
    /// <summary>Записывает строку журнала.</summary>
    void Write(CoreLogLevel level, string category, string message, Exception? error = null);
}
