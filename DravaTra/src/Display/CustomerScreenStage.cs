namespace DravaTra.Display;

/// <summary>
/// The phase the customer screen is in: <c>idle</c> without lines, <c>ticket</c> while the order is taken,
/// <c>payment</c> while it is paid, and after payment <c>thanks</c> for a few seconds (when the thank-you is on)
/// before going idle.
/// </summary>
public sealed class CustomerScreenStage
{
    private bool _frozen;

    public string Phase { get; private set; } = "idle";

    /// <summary>When the thank-you ends; null when none is showing.</summary>
    public DateTimeOffset? ThanksUntil { get; private set; }

    /// <summary>Takes the till's new input; the thank-you starts when a payment's result comes to be held.</summary>
    public void Next(CustomerScreenInput input, bool thanksOn, int thanksSeconds, DateTimeOffset now)
    {
        var justPaid = input.Frozen && !_frozen;
        _frozen = input.Frozen;
        if (input.Frozen)
        {
            if (justPaid && thanksOn && thanksSeconds > 0)
            {
                Phase = "thanks";
                ThanksUntil = now.AddSeconds(thanksSeconds);
            }
            else if (ThanksUntil is null) Phase = input.Lines.Count > 0 ? "ticket" : "idle";
            return;
        }
        ThanksUntil = null;
        Phase = input.Lines.Count == 0 ? "idle" : input.Paying ? "payment" : "ticket";
    }

    /// <summary>Moves on from a thank-you whose time is up; true when the phase changed.</summary>
    public bool Tick(DateTimeOffset now)
    {
        if (ThanksUntil is not { } until || now < until) return false;
        ThanksUntil = null;
        Phase = "idle";
        return true;
    }
}
