namespace Garvora.Core.Support;

/// <summary>Реестр не ответил, прошёл ли возврат: он остаётся в списке незавершённых.</summary>
public sealed class RefundUncertainException(string message, Exception? inner = null) : Exception(message, inner);
