using Garvora.Core.Models;
using DravaTra.Money;

namespace DravaTra.App.Session;

/// <summary>
/// Everything the 'Equal split' sheet is, held between its renders as an
/// immutable record.
/// </summary>
/// <param name="Order">The order the sheet splits.</param>
/// <param name="Share">The current share of the split.</param>
/// <param name="Quote">The quote for the outstanding part, if any.</param>
/// <param name="Error">A message to show on the sheet when the last command's
/// answer was not a success.</param>
/// <param name="Fresh">True while <see cref="Quote"/> is up to date.</param>
/// <param name="CanCard">Whether settling one share by card is offered.</param>
public sealed record EqualSplitUi(
    OrderSummary Order,
    EqualSplit.Share Share,
    EqualPartQuote.Ready? Quote,
    string Currency,
    string? ShiftId,
    string? CashierSub,
    bool CanCard,
    bool Busy = false,
    string? Error = null,
    bool Fresh = true)
{
    /// <summary>
    /// Whether the outstanding part is the last one. While the quote is fresh,
    /// that is when there is nothing left to quote; while it is not, it is
    /// whether the share covers what is left (<see cref="EqualSplit.Share.Covers"/>).
    /// </summary>
    public bool Last => Fresh ? Quote is null : Share.Covers;
}
