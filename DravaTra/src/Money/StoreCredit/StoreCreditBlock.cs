namespace DravaTra.Money.StoreCredit;

/// <summary>Why a refund cannot go to store credit.</summary>
public enum StoreCreditBlock
{
    /// <summary>The location does not refund to store credit.</summary>
    Off,

    /// <summary>Store credit is issued by the server; the till is offline.</summary>
    Offline,

    /// <summary>An exchange gives goods back, not credit.</summary>
    Exchange,

    /// <summary>Only a valid sale can be refunded to credit.</summary>
    NotSale,

    /// <summary>The sale was paid from stored value; its money goes back where it came from.</summary>
    Origin,
}
