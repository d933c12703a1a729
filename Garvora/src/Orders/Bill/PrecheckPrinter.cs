using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using DravaTra.Print;
using Garvora.Auth;
using Garvora.Orders.Pay;

namespace Garvora.Orders.Bill;

/// <summary>
/// Prints guest papers (pre-check, slips, labels) through the bridge: the bridge's <c>POST /print</c> first, the
/// cloud relay's <c>print</c> command when no bridge answers or the printer hangs on another bridge. A paper for
/// the fiscal register goes as a non-fiscal document (<c>/fiscal/print-doc</c>, relay <c>fiscal.print-doc</c>).
/// </summary>
public sealed class PrecheckPrinter(
    Func<JsonObject, CancellationToken, Task<LanPrintOutcome?>> print,
    IHardwareCommands? relay,
    Func<bool> relayConnected,
    Func<string, JsonObject, CancellationToken, Task<LanSaleOutcome?>>? fiscal = null,
    Func<CancellationToken, Task<JsonNode?>>? devices = null)
{
    public static readonly TimeSpan RelayTimeout = TimeSpan.FromSeconds(20);

    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingDefault,
    };

    /// <summary>A fresh op id for a paper; the bridge prints an op id once.</summary>
    public static string NewOpId() => "pc_" + Guid.NewGuid().ToString("N")[..20];

    public async Task<PrecheckOutcome> PrintAsync(string locationId, PrintDocument doc, string opId, PrecheckText text,
        CancellationToken ct, string? intent = null, PrecheckRoute? route = null, string? role = null)
    {
        var body = new JsonObject { ["document"] = DocJson(doc), ["opId"] = opId, ["role"] = role ?? "receipt_printer" };
        if (route?.Target.DeviceId is { Length: > 0 } device) body["deviceId"] = device;
        if (!string.IsNullOrEmpty(intent)) body["intent"] = intent;
        LanPrintOutcome? lan = null;
        if (route?.Remote != true)
        {
            try { lan = await print(body, ct).ConfigureAwait(false); }
            catch (Exception ex) when (ex is HttpRequestException or IOException) { lan = new LanPrintOutcome.Unreachable(ex.Message); }
            switch (lan)
            {
                case LanPrintOutcome.Printed or LanPrintOutcome.Deduped: return new PrecheckOutcome.Printed();
                case LanPrintOutcome.Queued: return new PrecheckOutcome.Queued();
                case LanPrintOutcome.NoPrinter:
                    return new PrecheckOutcome.Failed(route is null ? text.ReasonNoPrinter : text.ReasonTargetMissing ?? text.ReasonNoPrinter);
                case LanPrintOutcome.RouteUnsupported r: return new PrecheckOutcome.Failed(r.Detail ?? text.ReasonNoPrinter);
                case LanPrintOutcome.Failed f: return new PrecheckOutcome.Failed(f.Error ?? text.ReasonNoPrinter, true);
            }
        }
        if (relay is null) return new PrecheckOutcome.Failed(text.ReasonNoBridge, true);
        if (!relayConnected()) return new PrecheckOutcome.Failed(text.ReasonOffline, true);
        if (route?.Target.BridgeId is { Length: > 0 } bridge) body["bridgeId"] = bridge;
        JsonNode reply;
        try { reply = await relay.SendAsync(locationId, "print", body, RelayTimeout, ct).ConfigureAwait(false); }
        catch (Exception ex) when (ex is HardwareCommandException or IOException or TimeoutException)
        {
            return new PrecheckOutcome.Failed(ex.Message, true);
        }
        var o = reply as JsonObject;
        if (o?["queued"] is JsonValue q && q.TryGetValue(out bool queued) && queued) return new PrecheckOutcome.Queued();
        if (Str(o, "error") is { } error) return new PrecheckOutcome.Failed(error == "no_printer" ? text.ReasonNoPrinter : error);
        return o?["ok"] is JsonValue ok && ok.TryGetValue(out bool good) && !good
            ? new PrecheckOutcome.Failed(text.ReasonNoPrinter, true)
            : new PrecheckOutcome.Printed();
    }

    /// <summary>
    /// Prints the paper on a fiscal register as a non-fiscal document. Refused for a kind that may not go there;
    /// the register must print text (<c>print.text</c> in the bridge's device list, when that list is at hand).
    /// This register's bridge is asked first; a register on another bridge, or no answer, goes through the relay.
    /// </summary>
    public async Task<PrecheckOutcome> PrintFiscalAsync(string locationId, PrintDocument doc, string opId, string kind,
        bool allowed, FiscalPrintTarget target, PrecheckText text, FiscalPrintTexts texts, CancellationToken ct)
    {
        if (!allowed) return new PrecheckOutcome.Failed(texts.NotAllowed);
        var payload = new JsonObject { ["document"] = DocJson(doc), ["opId"] = opId, ["kind"] = kind };
        if (target.DeviceId is { Length: > 0 } id) payload["deviceId"] = id;
        var here = true;
        if (devices is not null && await DeviceAsync(target.DeviceId, ct).ConfigureAwait(false) is var (found, d))
        {
            if (d is not null && !OrdersJson.DeviceCaps(d).Contains("print.text")) return new PrecheckOutcome.Failed(text.ReasonRegisterNoText);
            here = found || string.IsNullOrEmpty(target.BridgeId);
        }
        if (here && fiscal is not null)
        {
            switch (await fiscal(locationId, payload, ct).ConfigureAwait(false))
            {
                case LanSaleOutcome.Success: return new PrecheckOutcome.Fiscal();
                case LanSaleOutcome.Failed f when Unsupported(f.Reason): return new PrecheckOutcome.Failed(texts.OldPos);
                case LanSaleOutcome.Failed f: return new PrecheckOutcome.Failed(f.Reason ?? text.ReasonRegisterNoText);
            }
        }
        if (relay is null) return new PrecheckOutcome.Failed(text.ReasonNoBridge, true);
        if (!relayConnected()) return new PrecheckOutcome.Failed(text.ReasonOffline, true);
        if (target.BridgeId is { Length: > 0 } bridge) payload["bridgeId"] = bridge;
        try
        {
            var reply = await relay.SendAsync(locationId, "fiscal.print-doc", payload, RelayTimeout, ct).ConfigureAwait(false) as JsonObject;
            if (Str(reply, "error") is { } error) return new PrecheckOutcome.Failed(Unsupported(error) ? texts.OldPos : error);
            return reply?["ok"] is JsonValue ok && ok.TryGetValue(out bool good) && !good
                ? new PrecheckOutcome.Failed(text.ReasonRegisterNoText)
                : new PrecheckOutcome.Fiscal();
        }
        catch (Exception ex) when (ex is HardwareCommandException or IOException or TimeoutException)
        {
            return new PrecheckOutcome.Failed(ex.Message, true);
        }
    }

    /// <summary>The bridge's document JSON: <c>{lines: [{type, text, …}], width}</c>, unset fields left out.</summary>
    internal static JsonNode DocJson(PrintDocument doc) => JsonSerializer.SerializeToNode(doc, Json)!;

    internal static bool Unsupported(string? reason) =>
        reason is "unsupported" or "not_supported" or "route_unsupported" or "unknown_command" or "http 404";

    // Whether this register's bridge lists the register (by id, else any fiscal device) and that device.
    private async Task<(bool Found, JsonObject? Device)?> DeviceAsync(string? deviceId, CancellationToken ct)
    {
        JsonNode? list;
        try { list = await devices!(ct).ConfigureAwait(false); }
        catch (Exception ex) when (ex is HttpRequestException or IOException or JsonException) { return null; }
        if (list is null) return null;
        var all = ((list as JsonObject)?["devices"] ?? list) as JsonArray;
        var d = all?.OfType<JsonObject>().FirstOrDefault(o => string.IsNullOrEmpty(deviceId)
            ? Str(o, "role") is { } r && (r.StartsWith("fiscal", StringComparison.Ordinal) || r == "kkt")
            : Str(o, "id") == deviceId || Str(o, "deviceId") == deviceId);
        return (d is not null, d);
    }

    private static string? Str(JsonObject? o, string key) =>
        o?[key] is JsonValue v && v.TryGetValue(out string? s) && s.Length > 0 ? s : null;
}
