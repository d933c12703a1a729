namespace DravaTra.Money.Comp;

/// <summary>Why an order cannot take a comp or close as a staff meal now.</summary>
public enum StaffMealBlock
{
    /// <summary>The order is already paid or closed.</summary>
    Paid,

    /// <summary>The order is out for delivery.</summary>
    Delivery,
}
