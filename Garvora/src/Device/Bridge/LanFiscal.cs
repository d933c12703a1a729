using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.Orders.Pay;

namespace Garvora.Device.Bridge;

/// <summary>Reads the bridge's HTTP answer to a fiscal sale or fiscal document.</summary>
public static class LanFiscal
{
    /// <summary>
    /// A 2xx answer is a success carrying the receipt object, unless its body says <c>ok: false</c>;
    /// any other status is a refusal with the body's <c>error</c> (or the status) as the reason.
    /// </summary>
    public static LanSaleOutcome FromHttp(int status, string? body)
    {
        JsonObject? obj = null;
        try { obj = string.IsNullOrWhiteSpace(body) ? null : JsonNode.Parse(body) as JsonObject; }
        catch (JsonException) { }
        var error = Text(obj?["error"]) ?? Text(obj?["message"]);
        if (status is >= 200 and < 300)
            return obj?["ok"] is JsonValue ok && ok.TryGetValue<bool>(out var isOk) && !isOk
                ? new LanSaleOutcome.Failed(error ?? "refused")
                : new LanSaleOutcome.Success(obj);
        return new LanSaleOutcome.Failed(error ?? $"http {status}");
    }

    private static string? Text(JsonNode? n) => n switch
    {
        JsonValue v when v.TryGetValue<string>(out var s) && s.Length > 0 => s,
        JsonObject o => Text(o["message"]) ?? Text(o["code"]),
        _ => null,
    };
}
