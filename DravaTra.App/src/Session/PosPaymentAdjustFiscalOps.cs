using System.Text.Json.Nodes;
using DravaTra.Design.Session;
using DravaTra.Money.PaymentAdjust;

namespace DravaTra.App.Session;

/// <summary>
/// The card-correction calls routed through the paired KKT Site.
/// Probe = `GET /fiscal/status` + `GET /fiscal/registration-info` (the latter
/// only when the KKT advertises `correctionItems`). Correction =
/// `POST /fiscal/correction` with the desktop confirm flag stripped.
/// </summary>
public static class PosPaymentAdjustFiscalOps
{
    public static readonly FiscalCommand Correction = new(
        "fiscal.correction", "/fiscal/correction",
        Mutating: true, NeedsConfirm: false, OnLan: false,
        Timeout: TimeSpan.FromSeconds(60), "POST");

    /// <summary>
    /// `GET /fiscal/registration-info` — read-only, like `status`.
    /// </summary>
    public static readonly FiscalCommand RegistrationInfo = new(
        "fiscal.registration-info", "/fiscal/registration-info",
        Mutating: false, NeedsConfirm: false, OnLan: true,
        Timeout: TimeSpan.FromSeconds(15), "GET");

    public static async Task<AdjustKktProbe> ProbeAsync(PosFiscalOps ops, string locationId, CancellationToken ct)
    {
        var fresh = await ops.SendAsync(FiscalCommand.Status, locationId, ct: ct).ConfigureAwait(false);
        if (fresh is not FiscalOpResult.Ok { Data: { } status })
        {
            // A failed or empty status read still yields a probe, with status and registration
            // both null.
            return PosPaymentAdjustFiscal.KktOf(null, openSession: null, registration: null);
        }
        // A wrapped answer carries the status under "result".
        var st = status is JsonObject root && root["capabilities"] is null && root["result"] is JsonObject inner
            ? inner
            : status;
        // Only a JSON boolean true counts; a missing flag, a string "true" or a non-boolean leaves
        // correction off.
        var canCorrect = st is JsonObject o
            && o["capabilities"] is JsonObject caps
            && caps["correctionItems"] is JsonValue cv
            && cv.TryGetValue<bool>(out var v) && v;
        JsonNode? reg = null;
        if (canCorrect)
        {
            var result = await ops.SendAsync(RegistrationInfo, locationId, ct: ct).ConfigureAwait(false);
            // A failed registration read leaves it null instead of failing the whole probe.
            reg = result is FiscalOpResult.Ok ok ? ok.Data : null;
        }
        return PosPaymentAdjustFiscal.KktOf(st, openSession: null, registration: reg);
    }

    public static async Task<AdjustCorrectionOutcome> CorrectionAsync(PosFiscalOps ops, string locationId, JsonObject body, CancellationToken ct)
    {
        // KKT writes are refused by the write gate before anything is sent.
        if (PosWriteGate.Current.Refuses(PosWritePoint.FrKktWrite))
        {
            return new AdjustCorrectionOutcome(false, null, "design_mode", true);
        }
        // The desktop's confirm-dialog flag must not ride the wire.
        var wire = (JsonObject)body.DeepClone();
        wire.Remove("confirm");
        var result = await ops.SendAsync(Correction, locationId, wire, confirmed: true, ct: ct).ConfigureAwait(false);
        // An Ok reply counts as success unless "ok" is a boolean false. An Unknown result carries
        // a false last flag, as success does, while refusals and "no route" carry true.
        return result switch
        {
            FiscalOpResult.Ok ok => ok.Data is JsonObject resp
                                    && resp["ok"] is JsonValue v
                                    && v.TryGetValue<bool>(out var fine) && !fine
                                    ? new AdjustCorrectionOutcome(false, null,
                                        resp["error"]?.ToString() ?? "correction failed", true)
                                    : new AdjustCorrectionOutcome(true, ok.Data, null, false),
            FiscalOpResult.Unknown u => new AdjustCorrectionOutcome(false, null, u.Reason, false),
            _ => new AdjustCorrectionOutcome(false, null, result.ErrorText ?? "no route", true),
        };
    }
}
