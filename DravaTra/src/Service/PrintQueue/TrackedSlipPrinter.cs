using DravaTra.Print;
using Garvora.Auth;
using Garvora.Orders.Bill;

namespace DravaTra.Service.PrintQueue;

/// <summary>
/// The guest-paper printer with a memory: every paper that fails lands in the <see cref="PrintFailureLog"/> with what
/// it takes to print it again, and a later success under the same op id takes it off. Retry prints the stored paper
/// under its own op id, so a paper that did come out after all is not printed twice.
/// </summary>
public sealed class TrackedSlipPrinter(PrecheckPrinter printer, PrintFailureLog log)
{
    public Task<PrecheckOutcome> PrintAsync(string locationId, PrintDocument doc, string opId, PrecheckText text,
        CancellationToken ct, string? intent = null, PrecheckRoute? route = null, string? role = null) =>
        TrackAsync(opId, PrintFailure.KindOf(opId, intent), PrintFailure.CaptionOf(doc),
            (t, c) => printer.PrintAsync(locationId, doc, opId, t, c, intent, route, role), text, ct);

    public Task<PrecheckOutcome> PrintFiscalAsync(string locationId, PrintDocument doc, string opId, string kind,
        bool allowed, FiscalPrintTarget target, PrecheckText text, FiscalPrintTexts texts, CancellationToken ct) =>
        TrackAsync(opId, PrintFailure.KindOf(opId, kind), PrintFailure.CaptionOf(doc),
            (t, c) => printer.PrintFiscalAsync(locationId, doc, opId, kind, allowed, target, t, texts, c), text, ct);

    /// <summary>Prints the failed paper again. One no longer listed (dismissed, or printed meanwhile) fails as gone.</summary>
    public Task<PrecheckOutcome> RetryAsync(string opId, PrecheckText text, CancellationToken ct) =>
        log.Find(opId) is { Replay: { } replay } f
            ? TrackAsync(opId, f.Kind, f.Caption, replay, text, ct)
            : Task.FromResult<PrecheckOutcome>(new PrecheckOutcome.Failed(text.ReasonTargetMissing ?? text.ReasonNoPrinter));

    private async Task<PrecheckOutcome> TrackAsync(string opId, PrintPaperKind kind, string? caption,
        Func<PrecheckText, CancellationToken, Task<PrecheckOutcome>> print, PrecheckText text, CancellationToken ct)
    {
        PrecheckOutcome outcome;
        try { outcome = await print(text, ct).ConfigureAwait(false); }
        catch (Exception ex) when (ex is HttpRequestException or IOException or TimeoutException)
        {
            outcome = new PrecheckOutcome.Failed(ex.Message, true);
        }
        if (outcome is PrecheckOutcome.Failed failed)
            log.Record(new PrintFailure(opId, kind, caption, DateTimeOffset.UtcNow, failed.Reason, 1, NeverSent(failed.Reason, text)) { Replay = print });
        else
            log.Dismiss(opId);
        return outcome;
    }

    // The known refusals (no printer, no bridge, offline, no text on the register) mean nothing reached paper; any
    // other failure (a printer error, a lost answer) may have printed part or all of it.
    private static bool NeverSent(string reason, PrecheckText t) =>
        reason == t.ReasonNoPrinter || reason == t.ReasonNoBridge || reason == t.ReasonOffline
        || reason == t.ReasonRegisterNoText || reason == t.ReasonTargetMissing;
}
