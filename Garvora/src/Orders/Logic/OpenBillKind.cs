namespace Garvora.Orders.Logic;

/// <summary>The kind of an open bill, used to filter and label the open-bills list.</summary>
public enum OpenBillKind
{
    DineIn,
    Takeout,
    TakeOut = Takeout,
    Delivery,
    Online,
    /// <summary>The bill now open on the register.</summary>
    Current,
    /// <summary>A bill parked to be paid later.</summary>
    Later,
    /// <summary>A bill carrying a service charge.</summary>
    ServiceFee,
}
