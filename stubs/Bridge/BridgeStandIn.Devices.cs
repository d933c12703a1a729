// Stand-in for the bridge's card terminal and scale, used by tests only: GET /terminal/status, POST /terminal/charge,
// /terminal/preauth, /terminal/reconcile, /terminal/void, GET /terminal/capabilities and GET /scale/weight.
// An approved operation is remembered by its opId, so /terminal/reconcile can tell what became of it.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace DravaTra.Stubs.Bridge;

public sealed partial class BridgeStandIn
{
    /// <summary>The terminal <c>/terminal/status</c> reports; null answers 404 <c>no_terminal</c>.</summary>
    public JsonObject? Terminal { get; set; } = new() { ["deviceId"] = "term-1", ["vendor"] = "Ingenico", ["model"] = "Move/5000" };
    /// <summary>How many of the next charges or holds the card declines.</summary>
    public int DeclineNext { get; set; }
    /// <summary>How many of the next charges or holds are approved but answered with 502 (the answer is lost).</summary>
    public int LoseNext { get; set; }
    /// <summary>Reconcile answers <c>unknown</c> instead of what the terminal did.</summary>
    public bool ReconcileUnknown { get; set; }
    public ConcurrentDictionary<string, JsonObject> Approved { get; } = new();
    public ConcurrentQueue<string> Voided { get; } = new();
    /// <summary>The reading <c>/scale/weight</c> answers; null answers 404 <c>no_scale</c>.</summary>
    public JsonObject? Scale { get; set; }

    private (int, JsonObject) Device(string method, string path, JsonObject? body) => (method, path) switch
    {
        ("GET", "/terminal/status") => Terminal is null ? (404, Error("no_terminal")) : (200, (JsonObject)Terminal.DeepClone()),
        ("GET", "/terminal/capabilities") => (200, new JsonObject { ["preauth"] = true }),
        ("POST", "/terminal/charge" or "/terminal/preauth") when body?["opId"] is not null => Charge(body),
        ("POST", "/terminal/reconcile") when body?["opId"] is not null => Reconcile(body["opId"]!.GetValue<string>()),
        ("POST", "/terminal/void") when body?["opId"] is not null => Void(body["opId"]!.GetValue<string>()),
        ("GET", "/scale/weight") => Scale is null ? (404, Error("no_scale")) : (200, (JsonObject)Scale.DeepClone()),
        _ => (404, Error("not_found")),
    };

    private (int, JsonObject) Charge(JsonObject body)
    {
        var opId = body["opId"]!.GetValue<string>();
        if (DeclineNext > 0)
        {
            DeclineNext--;
            return (200, new JsonObject { ["approved"] = false, ["message"] = "insufficient funds" });
        }
        var tx = Approved.GetOrAdd(opId, _ => new JsonObject
        {
            ["approved"] = true, ["transactionId"] = "trx-" + opId, ["rrn"] = "RRN" + Approved.Count, ["authCode"] = "A1B2C3",
            ["cardMask"] = "411111******1111", ["brand"] = "Visa", ["amountMinor"] = body["amountMinor"]?.DeepClone(), ["deviceId"] = "term-1",
        });
        if (LoseNext > 0)
        {
            LoseNext--;
            return (502, Error("terminal_timeout"));
        }
        return (200, (JsonObject)tx.DeepClone());
    }

    private (int, JsonObject) Reconcile(string opId) =>
        ReconcileUnknown ? (200, new JsonObject { ["status"] = "unknown" })
        : Approved.TryGetValue(opId, out var tx) ? (200, new JsonObject { ["status"] = "approved", ["transaction"] = tx.DeepClone() })
        : (200, new JsonObject { ["status"] = "not_found" });

    private (int, JsonObject) Void(string opId)
    {
        Voided.Enqueue(opId);
        return (200, new JsonObject { ["approved"] = Approved.TryRemove(opId, out _) });
    }

    private static JsonObject Error(string code) => new() { ["error"] = code };
}
