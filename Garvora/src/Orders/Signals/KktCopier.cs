/*
 * Prints the fiscal register's own copy of its last receipt, asking the bridge through the given
 * function first and the relay only when that function returns null. A bridge failure ends the
 * attempt: reasons PrecheckPrinter calls unsupported become Unsupported, others Failed. Relay
 * replies and exceptions map the same way.
 */
using System.Text.Json.Nodes;
using Garvora.Orders.Bill;
using Garvora.Orders.Pay;

namespace Garvora.Orders.Signals;

/// <summary>
/// Prints the copy of the last receipt the fiscal register itself keeps (<c>/fiscal/print-doc</c> with
/// <c>copyLast</c>): the register's bridge first, the cloud relay's <c>fiscal.print-doc</c> when no bridge answers.
/// </summary>
public sealed class KktCopier(
    Func<string, JsonObject, CancellationToken, Task<LanSaleOutcome?>> fiscal,
    IHardwareCommands? relay,
    Func<bool> relayConnected)
{
    public async Task<KktCopyOutcome> PrintLastAsync(string locationId, CancellationToken ct)
    {
        // Each call gets a fresh opId: "kc_" plus the first 20 hex characters of a new GUID; the
        // same payload then goes to the relay.
        var payload = new JsonObject { ["copyLast"] = true, ["opId"] = "kc_" + Guid.NewGuid().ToString("N")[..20] };
        // No case matches null, so a null bridge result falls through to the relay.
        switch (await fiscal(locationId, payload, ct).ConfigureAwait(false))
        {
            case LanSaleOutcome.Success: return new KktCopyOutcome.Printed();
            case LanSaleOutcome.Failed f when PrecheckPrinter.Unsupported(f.Reason): return new KktCopyOutcome.Unsupported();
            case LanSaleOutcome.Failed f: return new KktCopyOutcome.Failed(f.Reason ?? "refused");
        }
        if (relay is null || !relayConnected()) return new KktCopyOutcome.Failed("offline");
        try
        {
            var reply = await relay.SendAsync(locationId, "fiscal.print-doc", payload, PrecheckPrinter.RelayTimeout, ct).ConfigureAwait(false);
            // Only a string error in the reply counts as failure; any other reply, even a
            // non-object, counts as printed.
            if ((reply as JsonObject)?["error"] is JsonValue e && e.TryGetValue(out string? error))
                return PrecheckPrinter.Unsupported(error) ? new KktCopyOutcome.Unsupported() : new KktCopyOutcome.Failed(error);
            return new KktCopyOutcome.Printed();
        }
        catch (Exception ex) when (ex is HardwareCommandException or IOException or TimeoutException)
        {
            return new KktCopyOutcome.Failed(ex.Message);
        }
    }
}
