using DravaTra.Card;
using Garvora.Core.Models;

namespace DravaTra.Hotel;

/// <summary>The terminal calls of card holds: place, look up, take and release.</summary>
public interface IHoldBridge
{
    Task<TerminalOutcome<TerminalChargeResult>> PreauthAsync(TerminalPreauthRequest req, CancellationToken ct = default);

    Task<TerminalOutcome<TerminalTransactionStatus>> ReconcileAsync(string opId, string deviceId, CancellationToken ct = default);

    Task<TerminalOutcome<TerminalCaptureResult>> CaptureAsync(TerminalCaptureRequest req, CancellationToken ct = default);

    Task<TerminalOutcome<TerminalVoidResult>> VoidAsync(string deviceId, string opId, string transactionId, CancellationToken ct = default);

    /// <summary>Whether the terminal can hold amounts; null when it cannot be asked.</summary>
    Task<bool?> PreauthSupportedAsync(string? deviceId, CancellationToken ct = default);
}
