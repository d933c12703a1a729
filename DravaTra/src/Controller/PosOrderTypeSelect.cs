namespace DravaTra.Controller;

/// <summary>What selecting an order type did to the ticket.</summary>
public enum PosOrderTypeSelect
{
    /// <summary>The type was set.</summary>
    Changed,

    /// <summary>The ticket had that type already.</summary>
    Same,

    /// <summary>The type is not offered here, or the ticket's type is locked.</summary>
    Refused,
}
