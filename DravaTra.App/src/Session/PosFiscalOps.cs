/*
 * Sends fiscal register commands over up to three transports in order: the local bridge, the LAN
 * bridge when the command allows it, then the cloud hardware-command adapter. Each reply is
 * classified into a FiscalOpResult of Ok, Refused, Unknown or NoRoute. A reply that classifies to
 * null (not delivered, a 404 with no error, a LAN 401/403) hands the same body to the next
 * transport. Static helpers chain Z-then-retry, open-shift-then-retry and the stuck-receipt
 * cancel, turning exceptions other than cancellation into results. Other helpers build cash
 * payloads and pull codes and document numbers out of replies.
 */
using System.Text.Json.Nodes;
using Garvora.Orders.Pay;
using DravaTra.Design.Session;
using Garvora.Print.Bridge;

namespace DravaTra.App.Session;

public sealed class PosFiscalOps
{
    /// <summary>Cash-text cap (cloud opCash validation).</summary>
    public const int CashTextMax = 30;

    private readonly Func<string, string, string, JsonObject?, TimeSpan, CancellationToken, Task<BridgeHttpReply>> local;
    private readonly Func<string, string, string, JsonObject?, TimeSpan, CancellationToken, Task<BridgeHttpReply>> lan;
    private readonly IHardwareCommands? cloud;
    /// <summary>
    /// Checked only after both bridges have failed to classify, so a dead cloud link is reported as
    /// NoRoute "offline" rather than the bridge reason.
    /// </summary>
    private readonly Func<bool> cloudUp;

    public PosFiscalOps(
        Func<string, string, string, JsonObject?, TimeSpan, CancellationToken, Task<BridgeHttpReply>> local,
        Func<string, string, string, JsonObject?, TimeSpan, CancellationToken, Task<BridgeHttpReply>> lan,
        IHardwareCommands? cloud, Func<bool> cloudUp)
    {
        this.local = local;   this.lan = lan;   this.cloud = cloud;   this.cloudUp = cloudUp;
    }

    /// <summary>Verb runner. <paramref name="confirmed"/> is required for money-moving ops;
    /// <paramref name="payload"/> is copied, so caller retries keep their original body.</summary>
    public async Task<FiscalOpResult> SendAsync(
        FiscalCommand cmd, string locationId,
        JsonObject? payload = null, bool confirmed = false,
        JsonObject? approval = null, CancellationToken ct = default)
    {
        // The confirmation check runs before the design-mode gate, and both refusals return before
        // any transport is contacted.
        if (cmd.NeedsConfirm && !confirmed)
            return new FiscalOpResult.Refused("confirm_required", "confirm_required");

        if (cmd.Mutating && PosWriteGate.Current.Refuses(PosWritePoint.Fiscal))
            return new FiscalOpResult.Refused("design_mode", "design_mode");

        // The clone keeps the caller's payload free of the added "confirm" flag; a null payload
        // becomes an empty object.
        var body = (JsonObject?)payload?.DeepClone() ?? new JsonObject();
        if (cmd.NeedsConfirm) body["confirm"] = true;
        // GET sends no HTTP body even when a payload is given, but the full body is still used for
        // the cloud call below.
        var httpBody = cmd.Method == "GET" ? null : body;

        // Overwritten by the latest NotDelivered reason. A 404 without an error or a LAN 401/403
        // also classifies to null but keeps the earlier reason.
        var why = "no bridge";

        var b = await local(locationId, cmd.Method, cmd.Path, httpBody, cmd.Timeout, ct).ConfigureAwait(false);
        var viaLocal = FromHttp(b, FiscalOpVia.Local, cmd);
        if (viaLocal != null) return viaLocal;
        if (b is BridgeHttpReply.NotDelivered nd) why = nd.Reason;

        // Commands not marked OnLan go straight from the local bridge to the cloud.
        if (cmd.OnLan && lan != null)
        {
            var r = await lan(locationId, cmd.Method, cmd.Path, httpBody, cmd.Timeout, ct).ConfigureAwait(false);
            var viaLan = FromHttp(r, FiscalOpVia.Lan, cmd);
            if (viaLan != null) return viaLan;
            if (r is BridgeHttpReply.NotDelivered lq) why = lq.Reason;
        }

        // With no cloud adapter, the last bridge reason, or "no bridge", explains the failure.
        if (cloud == null) return new FiscalOpResult.NoRoute(why);
        if (!cloudUp()) return new FiscalOpResult.NoRoute("offline");

        // A second clone means only the cloud body carries the approval. The approval is cloned
        // too, because a JsonNode cannot be attached to two parents.
        var cmdBody = (JsonObject)body.DeepClone();
        if (approval != null) cmdBody["approval"] = approval.DeepClone();
        try
        {
            var resp = await cloud.SendAsync(locationId, cmd.Cloud, cmdBody, cmd.Timeout, ct).ConfigureAwait(false);
            // A response that is not a JSON object is treated as Ok with the raw node as its data.
            return FromBody(resp as JsonObject, resp, FiscalOpVia.Cloud);
        }
        catch (HardwareCommandException ex)
        {
            var msg = ex.Message;
            // A timeout on a mutating command becomes Unknown, since the register may have acted.
            // A read-only command gets Refused with code "timeout".
            if (IsTimeout(msg))
                return cmd.Mutating ? new FiscalOpResult.Unknown(msg, FiscalOpVia.Cloud)
                    : new FiscalOpResult.Refused(msg, "timeout", FiscalOpVia.Cloud);
            return new FiscalOpResult.Refused(msg, CodeOf(msg), FiscalOpVia.Cloud);
        }
    }

    /// <summary>Runs Z, then the retry only when Z closed. An unknown or failed Z stops the
    /// chain; an exception counts as an unknown outcome. Never call from a poll loop.</summary>
    public static async Task<ZThenRetryOutcome> ZThenRetryAsync(
        Func<Task<FiscalOpResult>> z, Func<Task<FiscalOpResult>>? retry)
    {
        FiscalOpResult zr;
        // Cancellation propagates. Any other exception becomes Unknown so that ZFailureOf maps it
        // to ZUnknown.
        try { zr = await z().ConfigureAwait(false); }
        catch (Exception ex) when (ex is not OperationCanceledException)
        { zr = new FiscalOpResult.Unknown(ex.Message, FiscalOpVia.Local); }

        // ZFailed or ZUnknown stops the chain here, with a null retry result.
        if (ZFailureOf(zr) is { } stage) return new ZThenRetryOutcome(stage, zr, null);
        if (retry == null) return new ZThenRetryOutcome(ZRetryStage.ZDoneNoRetry, zr, null);

        FiscalOpResult sale;
        try { sale = await retry().ConfigureAwait(false); }
        catch (Exception ex) when (ex is not OperationCanceledException)
        { sale = new FiscalOpResult.Unknown(ex.Message, FiscalOpVia.Local); }
        return new ZThenRetryOutcome(ZRetryStage.Retried, zr, sale);
    }

    /// <summary>openShift + ONE retry. Returns the RETRY result; null when the open itself
    /// failed (the caller shows its error). Never call from a poll loop.</summary>
    public static async Task<FiscalOpResult?> OpenShiftThenRetryAsync(
        Func<Task<FiscalOpResult>> open, Func<Task<FiscalOpResult>> retry)
    {
        // A non-Ok open or a thrown open returns null, and the retry never runs.
        try { if (await open().ConfigureAwait(false) is not FiscalOpResult.Ok) return null; }
        catch (Exception ex) when (ex is not OperationCanceledException) { return null; }
        try { return await retry().ConfigureAwait(false); }
        catch (Exception ex) when (ex is not OperationCanceledException)
        { return new FiscalOpResult.Unknown(ex.Message, FiscalOpVia.Local); }
    }

    /// <summary>Z failure → the fiscal retry is allowed ONLY when Z closed. An Unknown Z outcome
    /// and a Z-specific unknown refusal both map to ZUnknown; any other result is ZFailed.
    /// null = Z closed, retry allowed.</summary>
    public static ZRetryStage? ZFailureOf(FiscalOpResult z) => z switch {
        FiscalOpResult.Ok             => null,
        FiscalOpResult.Unknown        => ZRetryStage.ZUnknown,
        FiscalOpResult.Refused r when PosFiscalGuide.IsZOutcomeUnknown(r.Error)
                                      => ZRetryStage.ZUnknown,
        _                             => ZRetryStage.ZFailed,
    };

    /// <summary>Start-of-day cancel, unless the status reports no open receipt. Status
    /// unknown/failed → try the cancel.</summary>
    public static async Task<bool> CancelStuckAsync(
        Func<Task<FiscalOpResult>> status, Func<Task<FiscalOpResult>> cancel, bool force)
    {
        // force skips the status probe and always attempts the cancel.
        if (!force)
        {
            FiscalOpResult s;
            // A failed status call leaves s null. The pattern test below then fails, so the cancel
            // is tried.
            try { s = await status(); }
            catch (Exception ex) when (ex is not OperationCanceledException) { s = null!; }
            // Only an Ok status with an explicit boolean receiptOpen false skips the cancel and
            // counts as success.
            if (s is FiscalOpResult.Ok ok && ok.Data is JsonObject o
                && o["receiptOpen"] is JsonValue rv && rv.TryGetValue<bool>(out var open) && !open)
                return true;
        }
        try { return await cancel() is FiscalOpResult.Ok; }
        catch (Exception ex) when (ex is not OperationCanceledException) { return false; }
    }

    /// <summary>Trim, collapse whitespace, cap at 30. Empty text = no text.</summary>
    public static string? CashTextOf(string? raw)
    {
        // For example, "  Float \n top  up " becomes "Float top up". A null input becomes an empty
        // string and returns null.
        var t = System.Text.RegularExpressions.Regex.Replace(raw ?? "", @"\s+", " ").Trim();
        // Trimming again after the cut removes a space left at the cut point, so the result can be
        // shorter than 30.
        if (t.Length > CashTextMax) t = t[..CashTextMax].Trim();
        return t.Length > 0 ? t : null;
    }

    /// <summary>The cloud opCash payload: amount is SIGNED (negative = OUT); text is sent
    /// only when present.</summary>
    public static JsonObject CashPayload(long signedMinor, string? text)
    {
        // The amount is in minor units, so -1500 records a cash-out of 15.00.
        var p = new JsonObject { ["amount"] = signedMinor };
        if (text != null) p["text"] = text;
        return p;
    }

    /// <summary>Replay one failed sale against its own location. The stored payload keeps its
    /// opId — same receipt on every transport. A negative Sale (refund) needs
    /// <paramref name="confirmed"/>.</summary>
    public Task<FiscalOpResult> RetrySaleAsync(
        FiscalSaleRecord rec, bool confirmed = false,
        JsonObject? approval = null, CancellationToken ct = default)
    {
        // An unconfirmed refund is refused before any transport is tried.
        if (rec.IsRefund && !confirmed)
            return Task.FromResult<FiscalOpResult>(
                new FiscalOpResult.Refused("confirm_required", "confirm_required"));
        // Confirmed refund: stamp the body's "confirm" for the local bridge.
        var body = (JsonObject)rec.Payload.DeepClone();
        // A refund is sent with OnLan switched off, so it goes to the local bridge and then the
        // cloud only. A regular sale keeps the command's own LAN setting.
        if (rec.IsRefund) body["confirm"] = true;
        return SendAsync(rec.IsRefund
            ? FiscalCommand.Sale with { OnLan = false }
            : FiscalCommand.Sale,
            rec.LocationId, body, confirmed, approval, ct);
    }

    // ── classification ────────────────────

    internal static FiscalOpResult? FromHttp(BridgeHttpReply reply, FiscalOpVia via, FiscalCommand cmd) => reply switch
    {
        BridgeHttpReply.NotDelivered                       => null,
        BridgeHttpReply.Broken b when !cmd.Mutating        => new FiscalOpResult.Refused(b.Reason, "timeout", via),
        BridgeHttpReply.Broken b                           => new FiscalOpResult.Unknown(b.Reason, via),
        BridgeHttpReply.Answered ans                        => FromAnswer(ans.Status, ans.Body, via),
        _                                                   => null,
    };

    /// <summary>
    /// Maps an HTTP answer to a result, or to null when the next transport should try.
    /// </summary>
    private static FiscalOpResult? FromAnswer(int status, string body, FiscalOpVia via)
    {
        var o = Parse(body);
        // Any 2xx goes through FromBody. An unparsable body there yields Ok with null data.
        if (status is >= 200 and < 300) return FromBody(o, o, via);
        if (status == 404 && Str(o, "error") == null) return null;   // route is older — try the next transport
        // Only the LAN transport treats 401/403 as a reason to fall through to the cloud. On the
        // local bridge those statuses become Refused.
        var roomCold = via == FiscalOpVia.Lan && status is 401 or 403;
        if (roomCold) return null;
        // The message falls back to the status, e.g. "HTTP 500", and the code may be null.
        return new FiscalOpResult.Refused(Str(o, "error") ?? $"HTTP {status}", Str(o, "code"), via);
    }

    private static FiscalOpResult FromBody(JsonObject? o, JsonNode? raw, FiscalOpVia via)
    {
        // Only an explicit boolean ok:false counts as failure. A missing "ok" field or a null
        // object yields Ok.
        if (o?["ok"] is JsonValue v && v.TryGetValue<bool>(out var inner) && !inner)
        {
            // The message is taken from "error", then result.declineReason, then the literal
            // "error".
            var msg = Str(o, "error") ?? Str(o?["result"] as JsonObject, "declineReason") ?? "error";
            // A failure whose result.outcome is "unknown" means the register's state is unknown,
            // not refused.
            if (Str(o?["result"] as JsonObject, "outcome") == "unknown")
                return new FiscalOpResult.Unknown(msg, via);
            return new FiscalOpResult.Refused(msg, Str(o, "code"), via);
        }
        return new FiscalOpResult.Ok(raw, via);
    }

    private static readonly string[] TimeoutWords = ["timeout", "timed out", "тайм-аут"];
    /// <summary>
    /// Case-insensitive substring match, so "Request Timed Out after 30s" counts as a timeout.
    /// </summary>
    private static bool IsTimeout(string msg) => TimeoutWords.Any(w => msg.Contains(w, StringComparison.OrdinalIgnoreCase));

    private static readonly string[] KnownCodes =
    [
        "staff_pos_edit_required", "staff_void_required", "cash_out_approval_required",
        "staff_check_failed", "confirm_required", "opid_required", "invalid_payload",
        "bad_id", "station_managed", "forbidden", "not an admin connection",
    ];

    /// <summary>
    /// Known codes are matched as prefixes in list order. After that, offline phrases anywhere in
    /// the text map to "bridge_offline", e.g. "bridge unreachable: no route" gives
    /// "bridge_offline".
    /// </summary>
    public static string? CodeOf(string msg)
    {
        var t = msg.Trim();
        foreach (var c in KnownCodes)
            if (t.StartsWith(c, StringComparison.OrdinalIgnoreCase)) return c;
        if (t.Contains("bridge offline",     StringComparison.OrdinalIgnoreCase)
         || t.Contains("bridge unreachable", StringComparison.OrdinalIgnoreCase)
         || t.Contains("station_offline",    StringComparison.OrdinalIgnoreCase)) return "bridge_offline";
        if (t.StartsWith("ambiguous", StringComparison.OrdinalIgnoreCase))        return "ambiguous_bridge";
        if (t.StartsWith("unknown command", StringComparison.OrdinalIgnoreCase))   return "unknown_command";
        return null;
    }

    /// <summary>
    /// Holders are searched in the order report, result, root, and keys in list order within each
    /// holder. Empty and "0" values are skipped, so {"result":{"zNumber":0,"docNum":17}} yields
    /// "17".
    /// </summary>
    public static string? NumberOf(JsonNode? data)
    {
        if (data is not JsonObject o) return null;
        foreach (var holder in new[] { o["report"] as JsonObject, o["result"] as JsonObject, o })
        {
            if (holder == null) continue;
            foreach (var k in new[] { "number", "zNumber", "reportNumber", "fiscalReceiptNo", "docNum" })
            {
                if (holder[k] is JsonValue val
                    && val.ToString() is { Length: > 0 } s && s != "0") return s;
            }
        }
        return null;
    }

    private static JsonObject? Parse(string raw)
    {
        // Malformed JSON or a non-object root both yield null, which callers treat as no body.
        try { return JsonNode.Parse(raw) as JsonObject; }
        catch (System.Text.Json.JsonException) { return null; }
    }

    /// <summary>
    /// Only non-blank string values count. Numbers, booleans and whitespace-only strings read as
    /// absent.
    /// </summary>
    private static string? Str(JsonObject? o, string k)
        => o?[k] is JsonValue v && v.TryGetValue<string>(out var s) && !string.IsNullOrWhiteSpace(s) ? s : null;
}
