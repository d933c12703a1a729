using System.Text.Json.Nodes;

namespace DravaTra.Money.PaymentAdjust;

/// <summary>
/// What an adjust run reaches outside: the canonical order (to see whether the change already
/// landed), the order signal that books it, the fiscal correction, and optionally the terminal
/// void of a card part and a log line.
/// </summary>
public sealed class PaymentAdjustPorts(
    Func<string, CancellationToken, Task<JsonObject?>> loadOrder,
    Func<string, JsonObject?, CancellationToken, Task<bool>> send,
    Func<JsonObject, CancellationToken, Task<AdjustCorrectionOutcome>>? correction,
    Func<JsonObject, CancellationToken, Task<bool>>? terminalVoid,
    Action<string>? log)
{
    public Func<string, CancellationToken, Task<JsonObject?>> LoadOrder { get; } = loadOrder;
    public Func<string, JsonObject?, CancellationToken, Task<bool>> Send { get; } = send;
    public Func<JsonObject, CancellationToken, Task<AdjustCorrectionOutcome>>? Correction { get; } = correction;
    public Func<JsonObject, CancellationToken, Task<bool>>? TerminalVoid { get; } = terminalVoid;
    public Action<string>? Log { get; } = log;
}
