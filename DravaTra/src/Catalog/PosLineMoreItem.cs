namespace DravaTra.Catalog;

/// <summary>Entries of a ticket line's "more" menu.</summary>
public enum PosLineMoreItem
{
    ItemInfo,
    Note,
    Discount,
    RemoveDiscount,
    PrepAhead,
    Workflow,
}
