using Garvora.Core.Models;
using DravaTra.Card;
using DravaTra.Hotel;

namespace DravaTra.App.Screens
{
    /// <summary>
    /// A pre-authorisation modal's inputs (badge, screen).
    /// Record equality compares the delegates and services by reference.
    /// </summary>
    /// <param name="Texts">The localised bar-preauth wording set.</param>
    /// <param name="LocationId">The station's outbox location (WAL partition).</param>
    /// <param name="FolioId">The open folio id.</param>
    /// <param name="Currency">The station currency code (for the amount label).</param>
    /// <param name="Folio">Live reader — re-read after an await (saves move the folio).</param>
    /// <param name="Terminal">The aimed terminal, or null when none is registered.</param>
    /// <param name="Bridge">Payment round trips — the probe/pay/cancel calls.</param>
    /// <param name="Journal">The pending-hold WAL port.</param>
    /// <param name="MoneyMinor">The host's money renderer (minor → display).</param>
    /// <param name="Notify">Toasts a notice string.</param>
    /// <param name="Save">Writes the folio's hold and returns its result.</param>
    public sealed record BarPreauthViewData
    (
        BarPreauthTexts Texts,
        string LocationId,
        string FolioId,
        string Currency,
        System.Func<PosFolio?> Folio,
        HoldTerminalRef? Terminal,
        IHoldBridge Bridge,
        IJournalStorage Journal,
        string? By,
        System.Func<long, string> MoneyMinor,
        System.Action<string> Notify,
        System.Func<string, PosFolioHold, System.Threading.Tasks.Task<SignalResult>> Save)
    {
        /// <summary>
        /// The "Closed cheque" action (label + run), present only when the host supplies it.
        /// Null means no settle action; otherwise it holds a label and the action it runs.
        /// </summary>
        public (string Label, System.Action Run)? Settle { get; init; }
    }
}
