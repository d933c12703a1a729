using Garvora.Core.Models;
using DravaTra.Card;
using DravaTra.Hotel;

namespace DravaTra.App.Screens
{
    /// <summary>
    /// Record equality compares the delegates and services by reference.
    /// </summary>
    public sealed record BarPreauthViewData
    (
        BarPreauthTexts Texts,
        string LocationId,
        string FolioId,
        string Currency,
        System.Func<PosFolio> Folio,
        HoldTerminalRef Terminal,
        IHoldBridge Bridge,
        IJournalStorage Journal,
        string By,
        System.Func<long, string> MoneyMinor,
        System.Action<string> Notify,
        System.Func<string, PosFolioHold, System.Threading.Tasks.Task<SignalResult>> Save)
    {
        /// <summary>
        /// Null means no settle action; otherwise it holds a label and the action it runs.
        /// </summary>
        public (string, System.Action)? Settle { get; init; }
    }
}
