namespace DravaTra.Card;

/// <summary>The card terminal as a card charge needs it: is it there, charge, and what became of an operation.</summary>
public interface ITerminalTransport
{
    Task<TerminalAvailability> StatusAsync(CancellationToken ct = default);

    Task<TerminalOutcome<TerminalChargeResult>> ChargeAsync(TerminalChargeRequest req, CancellationToken ct = default);

    Task<TerminalOutcome<TerminalTransactionStatus>> ReconcileAsync(string opId, string deviceId, CancellationToken ct = default);
}
