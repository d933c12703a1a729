using Garvora.Core.Support;
using Garvora.Orders.Logic;

namespace DravaTra.Taking;

/// <summary>Wording of moving lines and merging bills, read from the register's string table (English when a key is missing).</summary>
public sealed record MoveLinesTexts(string Done, string Stale, string Duplicate, string Generic, string Offline,
    IReadOnlyDictionary<string, string> Refusals)
{
    public static MoveLinesTexts From(PosText t) => new(
        t["MoveLinesDone", "Lines moved."],
        t["MoveLinesStale", "The bill changed meanwhile. Open it again and repeat."],
        t["MoveLinesDuplicate", "These lines were already moved."],
        t["MoveLinesGeneric", "The lines could not be moved. Try again."],
        t["MoveLinesOffline", "No connection: lines move only online."],
        new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["terminal"] = t["MoveLinesErrTerminal", "A card payment is running on the bill."],
            ["aggregator"] = t["MoveLinesErrAggregator", "Delivery-service orders cannot be split."],
            ["partials"] = t["MoveLinesErrPartials", "The bill is already partly paid."],
            ["advances"] = t["MoveLinesErrAdvances", "The bill holds an advance payment."],
            ["corporate"] = t["MoveLinesErrCorporate", "The bill is charged to a corporate account."],
            ["loyalty"] = t["MoveLinesErrLoyalty", "Loyalty points were used on the bill."],
            ["family"] = t["MoveLinesErrFamily", "The bill belongs to a family account."],
            ["online"] = t["MoveLinesErrOnline", "Online-paid orders cannot be changed."],
            ["empty"] = t["MoveLinesErrEmpty", "Pick at least one line."],
            ["nobill"] = t["MoveLinesErrNoBill", "Lines move from a saved bill: send the ticket first."],
            ["unsent"] = t["ServiceGuestPayUnsent", "Send all items to the kitchen first"],
        });

    /// <summary>The message of an outcome: null when done, empty when there is nothing to say (cancelled), else the reason.</summary>
    public string? OutcomeError(MoveLinesOutcome outcome, string noAccess) => outcome switch
    {
        MoveLinesOutcome.Moved => null,
        MoveLinesOutcome.Cancelled => "",
        MoveLinesOutcome.Stale => Stale,
        MoveLinesOutcome.Duplicate => Duplicate,
        MoveLinesOutcome.Offline => Offline,
        MoveLinesOutcome.Forbidden => noAccess,
        MoveLinesOutcome.Refused r => Refusals.GetValueOrDefault(r.Code) ?? Generic,
        MoveLinesOutcome.Failed { Error: { Length: > 0 } error } => error,
        _ => Generic,
    };

    /// <summary>The sheet closes once done, or when the bill changed and must be opened again.</summary>
    public static bool ClosesSheet(MoveLinesOutcome outcome) => outcome is MoveLinesOutcome.Moved or MoveLinesOutcome.Stale or MoveLinesOutcome.Duplicate;
}
