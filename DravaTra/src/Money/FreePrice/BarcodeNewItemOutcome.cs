namespace DravaTra.Money.FreePrice;

/// <summary>How creating an item for an unknown barcode ended: created, or refused with the reason.</summary>
public abstract record BarcodeNewItemOutcome
{
    private BarcodeNewItemOutcome() { }

    /// <summary>The operator lacks the right and a manager's PIN would let it through.</summary>
    public virtual bool NeedsPin => false;

    public sealed record Created(BarcodeNewItem Item) : BarcodeNewItemOutcome;

    /// <summary>
    /// Refused: <c>offline</c>, <c>denied</c>, <c>taken</c> (the code is another item's, named by
    /// <see cref="OwnerItemId"/>/<see cref="OwnerName"/>), <c>invalid</c>, <c>code</c>, <c>category</c> or <c>failed</c>.
    /// </summary>
    public sealed record Refused(string Reason, string? OwnerItemId, string? OwnerName = null, bool Pin = false) : BarcodeNewItemOutcome
    {
        public override bool NeedsPin => Pin;
    }
}
