namespace DravaTra.Hotel;

/// <summary>How placing (or resuming) a card hold ended.</summary>
public abstract record PlaceHoldResult
{
    private PlaceHoldResult() { }

    /// <summary>The terminal holds the amount; the hold still has to be saved on the folio.</summary>
    public sealed record Held(PosFolioHold Hold) : PlaceHoldResult;

    /// <summary>The terminal refused; nothing is held.</summary>
    public sealed record Declined(string? Reason) : PlaceHoldResult;

    /// <summary>The terminal or its bridge cannot hold amounts.</summary>
    public sealed record Unsupported : PlaceHoldResult;

    /// <summary>The journal could not be written, so the terminal was not asked.</summary>
    public sealed record JournalFailed(string Error) : PlaceHoldResult;

    /// <summary>The terminal's answer was lost and it cannot tell: the journal keeps the hold for a later check.</summary>
    public sealed record Unknown(string? Reason) : PlaceHoldResult;
}
