namespace DravaTra.Money;

/// <summary>Notes and errors of the staff credentials sheet (sign-in of the manager, then PIN and badge edits).</summary>
public enum StaffCredentialsMsg
{
    AuthInvalid,
    AuthBadgeInvalid,
    AuthDenied,
    AuthNetwork,
    AuthUnavailable,
    ErrPinTaken,
    ErrPinInvalid,
    ErrBadgeTaken,
    ErrBadgeInvalid,
    ErrBadgeUnavailable,
    ErrNoRights,
    ErrOutOfScope,
    ErrGeneric,
    PinSaved,
    BadgeSaved,
    BadgeCleared,
}
