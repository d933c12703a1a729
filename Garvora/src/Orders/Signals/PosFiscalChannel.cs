using System.Text.Json.Nodes;
using Garvora.Orders.Pay;

namespace Garvora.Orders.Signals;

/// <summary>
/// The order controller's fiscal register: a sale goes to the location's bridge (<c>/fiscal/sale</c>) and, when no
/// bridge answers, through the cloud relay (<c>fiscal.sale</c>); the status likewise (<c>fiscal.status</c>).
/// </summary>
public sealed class PosFiscalChannel(
    Func<string, JsonObject, CancellationToken, Task<LanSaleOutcome?>> sale,
    Func<string, CancellationToken, Task<JsonNode?>> status,
    IHardwareCommands? relay)
{
    public static readonly TimeSpan SaleTimeout = TimeSpan.FromSeconds(45);
    public static readonly TimeSpan StatusTimeout = TimeSpan.FromSeconds(15);

    /// <summary>Done, failed with the register's reason, or skipped when the location has no register at all.</summary>
    public async Task<FiscalOutcome> SaleAsync(string locationId, JsonObject payload, CancellationToken ct)
    {
        var lan = await sale(locationId, payload, ct).ConfigureAwait(false);
        switch (lan)
        {
            case LanSaleOutcome.Success: return new FiscalOutcome(true, false, null);
            case LanSaleOutcome.Failed f when NoRegister(f.Reason): return new FiscalOutcome(false, true, null);
            case LanSaleOutcome.Failed f: return new FiscalOutcome(false, false, f.Reason ?? "refused");
        }
        if (relay is null) return lan is null ? new FiscalOutcome(false, true, null) : new FiscalOutcome(false, false, "no bridge");
        try
        {
            var reply = await relay.SendAsync(locationId, "fiscal.sale", payload, SaleTimeout, ct).ConfigureAwait(false) as JsonObject;
            var error = reply?["error"] is JsonValue e && e.TryGetValue(out string? s) ? s : null;
            if (NoRegister(error)) return new FiscalOutcome(false, true, null);
            return RefusalOf(reply) is { } refusal ? new FiscalOutcome(false, false, refusal) : new FiscalOutcome(true, false, null);
        }
        catch (Exception ex) when (ex is HardwareCommandException or IOException or TimeoutException)
        {
            return new FiscalOutcome(false, false, ex.Message);
        }
    }

    /// <summary>
    /// Why a register refused a relayed sale, as the bridge's own answer (LanFiscal) reads it: its <c>error</c> (other
    /// than "no register here"), or "refused" for a bare <c>"ok": false</c>; null when it printed or there is no register.
    /// </summary>
    public static string? RefusalOf(JsonObject? reply)
    {
        var error = reply?["error"] is JsonValue e && e.TryGetValue(out string? s) ? s : null;
        if (error is not null && !NoRegister(error)) return error;
        return reply?["ok"] is JsonValue ok && ok.TryGetValue(out bool good) && !good ? error ?? "refused" : null;
    }

    /// <summary>Whether a register's answer (<c>error</c>, or the bridge's reason) says the location has no register at all.</summary>
    public static bool NoRegister(string? reason) => reason is "no_fiscal" or "no_device";

    /// <summary>The register's status from the bridge, else from the relay; null when neither answers.</summary>
    public async Task<JsonNode?> StatusAsync(string locationId, CancellationToken ct)
    {
        if (await status(locationId, ct).ConfigureAwait(false) is { } here) return here;
        if (relay is null) return null;
        try { return await relay.SendAsync(locationId, "fiscal.status", new JsonObject(), StatusTimeout, ct).ConfigureAwait(false); }
        catch (Exception ex) when (ex is HardwareCommandException or IOException or TimeoutException) { return null; }
    }
}
