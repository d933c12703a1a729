namespace DravaTra.Money.Layaway;

/// <summary>How preparing an order for a layaway ended.</summary>
public enum LayawayBlock
{
    /// <summary>The state is there.</summary>
    Succeeded,

    /// <summary>A receipt of the order is being made; try again in a moment.</summary>
    ReceiptInProgress,

    /// <summary>The server could not be reached.</summary>
    Offline,

    /// <summary>The server refused or answered something unreadable.</summary>
    Failed,
}
