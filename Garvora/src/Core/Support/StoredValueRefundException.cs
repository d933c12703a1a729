namespace Garvora.Core.Support;

/// <summary>Возврат на подарочную карту или депозит не прошёл; <see cref="Code"/> — код сервера.</summary>
public sealed class StoredValueRefundException(string? code, string message) : Exception(message)
{
    public string? Code { get; } = code;
}
