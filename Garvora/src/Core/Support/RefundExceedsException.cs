namespace Garvora.Core.Support;

/// <summary>Возврат больше, чем осталось вернуть по чеку.</summary>
public sealed class RefundExceedsException(string message) : Exception(message);
