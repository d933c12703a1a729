namespace DravaTra.Money;

/// <summary>A receipt send that the server refused or could not do, with the reason.</summary>
public sealed class ReceiptSendFailure(ReceiptSendError reason, string? message = null, Exception? inner = null)
    : Exception(message ?? "receipt send: " + reason, inner)
{
    public ReceiptSendError Reason { get; } = reason;
}
