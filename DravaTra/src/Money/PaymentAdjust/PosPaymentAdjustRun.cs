using System.Text.Json.Nodes;

namespace DravaTra.Money.PaymentAdjust;

/// <summary>Runs an adjust to its end, or as far as it can go, so that a resume continues where it stopped.</summary>
public static class PosPaymentAdjustRun
{
    /// <summary>
    /// Prints the correction documents not printed yet (progress 0 and 1), then books the change on
    /// the order (progress 2) unless the canonical order already carries its operation id.
    /// A refused first document leaves nothing applied (Compensated); a refused second leaves
    /// CorrectionDone; an unknown document outcome is CorrectionIndefinite; an unknown or refused
    /// order answer after printed documents is ReceiptIndefinite.
    /// </summary>
    public static async Task<PaymentAdjustStage> RunAsync(PaymentAdjustAttempt a, PaymentAdjustPorts ports,
        Action<int> progress, CancellationToken ct)
    {
        a.Error = null;
        a.Definite = true;
        if (a.Pair is { } pair)
        {
            if (!pair.Ok || ports.Correction is null)
                return Stop(a, PaymentAdjustStage.Compensated, pair.Failure ?? "no fiscal route", true);
            for (var i = 0; i < pair.Docs.Count; i++)
            {
                if (a.DocsDone.Contains(i)) continue;
                progress(i);
                AdjustCorrectionOutcome r;
                try { r = await ports.Correction(pair.Docs[i], ct).ConfigureAwait(false); }
                catch (Exception e) when (e is not OperationCanceledException) { r = new AdjustCorrectionOutcome(false, null, e.Message, false); }
                if (r.Ok) { a.DocsDone.Add(i); continue; }
                ports.Log?.Invoke($"правка {a.OpId}: коррекция {i + 1} — {r.Error}");
                if (!r.Definite) return Stop(a, PaymentAdjustStage.CorrectionIndefinite, r.Error, false);
                return Stop(a, a.DocsDone.Count == 0 ? PaymentAdjustStage.Compensated : PaymentAdjustStage.CorrectionDone, r.Error, true);
            }
        }
        progress(2);
        try
        {
            if (await AlreadyBookedAsync(a, ports, ct).ConfigureAwait(false)) return Stop(a, PaymentAdjustStage.Done, null, true);
            if (await ports.Send(a.OrderId, Signal(a), ct).ConfigureAwait(false)) return Stop(a, PaymentAdjustStage.Done, null, true);
            return a.DocsDone.Count == 0
                ? Stop(a, PaymentAdjustStage.Compensated, "order refused", true)
                : Stop(a, PaymentAdjustStage.ReceiptIndefinite, "order refused", false);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            return Stop(a, PaymentAdjustStage.ReceiptIndefinite, e.Message, false);
        }
    }

    /// <summary>The order signal that books the change.</summary>
    public static JsonObject Signal(PaymentAdjustAttempt a) => new()
    {
        ["action"] = "payment_adjust",
        ["opId"] = a.OpId,
        ["fromMethod"] = a.Verdict.FromMethod,
        ["toMethod"] = a.Verdict.ToMethod,
        ["amount"] = a.Verdict.Amount,
        ["reasonCode"] = a.Verdict.ReasonCode,
        ["reason"] = a.Reason,
        ["session"] = a.CountIn,
        ["terminalVoided"] = a.TerminalVoided,
        ["fiscal"] = a.Pair is null ? "none" : "correctionPair",
    };

    private static async Task<bool> AlreadyBookedAsync(PaymentAdjustAttempt a, PaymentAdjustPorts ports, CancellationToken ct)
    {
        var canon = await ports.LoadOrder(a.OrderId, ct).ConfigureAwait(false);
        return canon?["paymentAdjustments"] is JsonArray list
            && list.OfType<JsonObject>().Any(x => x["opId"]?.ToString() == a.OpId);
    }

    private static PaymentAdjustStage Stop(PaymentAdjustAttempt a, PaymentAdjustStage stage, string? error, bool definite)
    {
        a.Stage = stage;
        a.Error = error;
        a.Definite = definite;
        return stage;
    }
}
