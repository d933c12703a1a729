using System.Collections.Generic;

namespace DravaTra.App.Session
{
    /// <summary>
    /// A fiscal-printer failure translated into what the CASHIER can DO — not the OPERATOR error,
    /// which is useless on a checkout ("upstream ERROR_NZ_SESSION -7231")."Z report needed: clear
    /// the blocking session on the printer and then retry.". Pure and side-effect-free, so the one
    /// thing the shop still points at its printer (the invoicer's text) decodes in one place and the
    /// decode TESTS; WHAT to do about it (offer a Z report, retry) stays in the POS. See
    /// docs/fiscal-printer.md → "Error handling: implemented in the POS, not the gateways".
    /// </summary>
    public sealed record FiscalFailureGuide(
        string Code,
        string Title,
        string Cause,
        IReadOnlyList<string> Steps,
        bool AtRegister,
        bool OfferZReport,
        bool OfferRetry,
        bool OfferZThenRetry,
        // Z closes the fiscal DAY but holds at the printer's own screen until Enter is pressed AT
        // IT — the fptr post-31.08 NonFiscalMode property is refused over LAN, so a Z cannot be
        // chained; the shop finishes with a tap on the terminal. Deliberately NOT OfferZThenRetry
        // (retrying into the un-acknowledged prompt just fails again) — the hint reads OriginalText.
        bool ZNeedsAckAtRegister,
        // only the unmatched FAIL:/ERROR: remainder — a named Raw never repeats itself in Cause
        string Raw)
    {
        // a textile-cleaning order's post-process attempt against a running sale: cancel the open
        // receipt (-3804), then retry the routing (docs/fiscal-printer.md → error handling)
        public bool OfferCancelThenRetry { get; init; }
    }
}
