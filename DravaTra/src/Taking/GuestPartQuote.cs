using DravaTra.Money;

namespace DravaTra.Taking;

/// <summary>
/// The quote for paying one guest's part of a bill: ready (the guest's items and the plan to pay), the guest's part is
/// the whole remainder (pay the bill instead), blocked (a payment runs), empty (nothing is the guest's), or refused
/// with the server's reason.
/// </summary>
public abstract record GuestPartQuote
{
    private GuestPartQuote() { }

    /// <summary>One item of the guest's part and how many of it.</summary>
    public sealed record Ref(string ItemId, double Count);

    /// <summary>The guest's items as the part is checked against the bill.</summary>
    public sealed record PartCheck(int GuestNo, IReadOnlyList<Ref> Refs);

    public sealed record Ready(PartCheck Check, EqualPartQuote.PartPlan Plan) : GuestPartQuote;
    public sealed record WholeRemainder : GuestPartQuote;
    public sealed record Blocked : GuestPartQuote;
    public sealed record Empty : GuestPartQuote;
    public sealed record Refused(string Text) : GuestPartQuote;
}
