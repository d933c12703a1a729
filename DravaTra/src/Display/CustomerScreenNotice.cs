namespace DravaTra.Display;

/// <summary>What the till tells the cashier about the customer screen: nothing; that it appeared by itself on a monitor; that the screens mirror; an offer to extend the desktop.</summary>
public enum CustomerScreenNotice
{
    None,
    DetectionStopped,
    Mirrored,
    Offer,
}
