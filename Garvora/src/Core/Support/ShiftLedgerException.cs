namespace Garvora.Core.Support;

/// <summary>Запись в журнал смен не удалась.</summary>
public sealed class ShiftLedgerException(string message, Exception? inner = null) : Exception(message, inner);
