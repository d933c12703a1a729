using Garvora.Core.Support;

namespace DravaTra.Card;

/// <summary>Where the register's card charge stands; the charge sheet is drawn from it.</summary>
public abstract record CardChargeState
{
    private CardChargeState() { }

    /// <summary>No charge and nothing to settle.</summary>
    public sealed record Idle : CardChargeState;

    /// <summary>The terminal is charging, or (<paramref name="Checking"/>) being asked what became of a charge whose answer was lost.</summary>
    public sealed record Charging(CardChargeRequest Request, string OpId, bool Checking) : CardChargeState;

    /// <summary>
    /// No money was taken: the terminal declined the card (<paramref name="Refused"/>) or could not be reached.
    /// </summary>
    public sealed record Declined(CardChargeRequest Request, string Reason, bool CanRetry, bool Refused) : CardChargeState;

    /// <summary>
    /// A charge whose outcome is not settled. <see cref="RecoveryStage.Checking"/>: the terminal is being asked
    /// (<paramref name="Approved"/> null) or has confirmed an approval no order recorded (true);
    /// <see cref="RecoveryStage.OperatorResolution"/>: the terminal cannot tell, the cashier decides from its slip.
    /// <paramref name="Live"/>: the charge just run, whose owner is waiting; otherwise one found in the journal.
    /// </summary>
    public sealed record Recovery(PosChargeJournalEntry Entry, RecoveryStage Stage, bool? Approved, bool Live) : CardChargeState;

    /// <summary>The journal of <paramref name="LocationId"/> could not be written (<c>write</c>, before any money moved), read (<c>read</c>) or parsed (<c>corrupt</c>).</summary>
    public sealed record JournalFault(string LocationId, string Problem, CardChargeRequest? Request) : CardChargeState;
}
