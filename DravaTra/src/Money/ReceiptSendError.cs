namespace DravaTra.Money;

/// <summary>Why a receipt copy was not sent.</summary>
public enum ReceiptSendError
{
    /// <summary>The send ran but the copy did not reach the guest.</summary>
    NotDelivered,
    /// <summary>The server gave no link for this receipt.</summary>
    LinkUnavailable,
    InvalidContact,
    /// <summary>The receipt's send limit for this contact is used up.</summary>
    LimitReached,
    NotFound,
    /// <summary>The server could not be reached.</summary>
    Unavailable,
}
