/*
 * Reads the device bridge's print queue and cancels one job in it, turning each bridge reply into
 * a plain result: BridgeJobsRead for the list and BridgeJobCancel for a cancel. Both go through
 * BridgeLinkJobsTransport, where a missing link gives null, which reads here as unreachable or
 * failed.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.Print.Bridge;

namespace DravaTra.Service.PrintQueue;

/// <summary>The bridge's print queue: the jobs waiting on its printers and the cancel of one of them.</summary>
public sealed class BridgeJobsClient(BridgeLinkJobsTransport transport)
{
    /// <summary>The waiting jobs, oldest first. No bridge or no answer is "unreachable"; a 404 is an older bridge.</summary>
    public async Task<BridgeJobsRead> ListAsync(CancellationToken ct)
    {
        if (await transport.GetAsync("/jobs", ct).ConfigureAwait(false) is not BridgeHttpReply.Answered a) return BridgeJobsRead.Unreachable;
        // Checked before the 2xx test: a 404 means the bridge answered but has no queue, so the
        // read is reachable and unsupported, with no jobs.
        if (a.Status == 404) return new BridgeJobsRead(true, true, []);
        if (a.Status is < 200 or > 299) return BridgeJobsRead.Unreachable;
        JsonNode? root;
        try { root = JsonNode.Parse(a.Body); }
        catch (JsonException) { return BridgeJobsRead.Unreachable; }
        // Accepts either {"jobs":[...]} or a bare array. Any other shape gives an empty list that
        // still counts as reachable.
        var list = ((root as JsonObject)?["jobs"] ?? root) as JsonArray;
        var jobs = (list ?? []).OfType<JsonObject>().Select(Job).OfType<BridgePrintJob>().OrderBy(j => j.QueuedAt).ToList();
        return new BridgeJobsRead(true, false, jobs);
    }

    /// <summary>Cancels the job with the op id, as the bridge answers it.</summary>
    public async Task<BridgeJobCancel> CancelAsync(string opId, CancellationToken ct)
    {
        var reply = await transport.PostAsync("/jobs/cancel", new JsonObject { ["opId"] = opId }, ct).ConfigureAwait(false);
        if (reply is not BridgeHttpReply.Answered a) return BridgeJobCancel.Failed;
        var error = Str(Parse(a.Body), "error");
        // Order matters: a 404 or a "not_found"/"gone" error wins even over a 2xx, and a 2xx
        // carrying any other error, such as "busy", is Failed.
        return (a.Status, error) switch
        {
            (404, _) or (_, "not_found" or "gone") => BridgeJobCancel.Gone,
            (_, "printing" or "in_progress") => BridgeJobCancel.Printing,
            ( >= 200 and <= 299, null) => BridgeJobCancel.Cancelled,
            _ => BridgeJobCancel.Failed,
        };
    }

    private static BridgePrintJob? Job(JsonObject o)
    {
        if (Str(o, "opId") is not { } opId) return null;
        var at = Str(o, "queuedAt") ?? Str(o, "createdAt");
        // A missing or unreadable time becomes now, so such a job sorts newest, and
        // BridgePrintJobs gives it 0 waited minutes, which is not stuck.
        return new BridgePrintJob(opId, Str(o, "deviceId"), Str(o, "role"),
            o["attempts"] is JsonValue n && n.TryGetValue(out int attempts) ? attempts : 0, Str(o, "lastErr") ?? Str(o, "lastError"),
            DateTimeOffset.TryParse(at, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out var t) ? t : DateTimeOffset.UtcNow);
    }

    private static JsonObject? Parse(string body)
    {
        try { return JsonNode.Parse(body) as JsonObject; }
        catch (JsonException) { return null; }
    }

    /// <summary>
    /// Empty strings and non-string values count as absent.
    /// </summary>
    private static string? Str(JsonObject? o, string key) =>
        o?[key] is JsonValue v && v.TryGetValue(out string? s) && s.Length > 0 ? s : null;
}
