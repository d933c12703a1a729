using System.Text.Json.Nodes;

namespace Garvora.Orders.KitchenPaper;

/// <summary>The outside world of a <see cref="KitchenPrintRun"/>: the cloud claim, the read-back, the printer and the clock.</summary>
public interface IKitchenPrintIo
{
    /// <summary>Writes the claim; false when it was not taken (offline or refused).</summary>
    Task<bool> SubmitAsync(KitchenPrintClaimOp op, CancellationToken ct);

    /// <summary>The order's <c>kitchenPrints</c>; null when the order cannot be read, an empty object when it has none.</summary>
    Task<JsonNode?> ReadBackAsync(CancellationToken ct);

    /// <summary>Prints the document; <c>printed</c>, <c>queued</c> or <c>failed</c>.</summary>
    Task<string> PrintAsync(KitchenDocument doc, string opId, KitchenPrintTarget target, CancellationToken ct);

    Task DelayAsync(int ms, CancellationToken ct);
}
