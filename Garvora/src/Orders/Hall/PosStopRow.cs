namespace Garvora.Orders.Hall;

/// <summary>One item of the stop list sheet, with the category it is listed under.</summary>
public sealed record PosStopRow(CdnMenuItem Item, string CategoryId = "")
{
    /// <summary>The item is off sale (on the stop list).</summary>
    public bool Stopped => Item.Stoplist;
}
