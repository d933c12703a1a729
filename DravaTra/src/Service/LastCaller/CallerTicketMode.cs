namespace DravaTra.Service.LastCaller;

/// <summary>How a ticket starts from a call: the caller attached to a plain ticket, a pickup, or a delivery.</summary>
public enum CallerTicketMode
{
    Attach,
    PickUp,
    Delivery,
    PickupFor = PickUp,
}
