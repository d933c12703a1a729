namespace DravaTra.Catalog;

/// <summary>How the till serves guests: at the counter or at tables.</summary>
public enum PosServiceMode
{
    Counter,
    Table,

    /// <summary>The point settings' name for <see cref="Table"/>.</summary>
    Tables = Table,

    /// <summary>The taking screen's name for <see cref="Table"/>.</summary>
    DineIn = Table,

    /// <summary>The payment screen's name for <see cref="Counter"/>: orders are taken away.</summary>
    Takeaway = Counter,
}
