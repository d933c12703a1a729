using DravaTra.Service.School;

namespace DravaTra.App.Session;

/// <summary>View state of the lookup-by-father money-in screen.
/// 
/// <c>Families</c> is <c>null</c> until a result lands, and <c>Searching</c> is a SEPARATE
/// bool, so a lookup in flight and a finished result are told apart.</summary>
public sealed record SchoolPayUi(
    string LocationId, string Currency, bool NumberOnly = false,
    bool Searching = false, string? LookupError = null, string Searched = "",
    IReadOnlyList<SchoolContactFamily>? Families = null, int FamiliesTotal = 0,
    SchoolPosAccount? Account = null,
    bool Busy = false,
    string? Error = null, bool ChargedRetry = false,
    SchoolPayDone? Done = null,
    int Version = 0);

/// <summary>A completed charge, kept so the farewell screen can say what actually happened.
/// <c>Queued</c> = parked in the outbox while the school's system is offline.
/// FiscalFailed, FiscalUnsupported, MovementFailed and RegistryMissing each mark a charge
/// that did not land cleanly; any of them turns on <see cref="Warn"/>.</summary>
public sealed record SchoolPayDone(
    string Kind, long AmountMinor, string AccountLabel, string? InvoiceNumber = null,
    bool Queued = false, bool FiscalFailed = false, bool FiscalUnsupported = false,
    bool MovementFailed = false, bool RegistryMissing = false)
{
    /// <summary>
    /// Queued alone never sets Warn, so a charge parked in the outbox shows as clean, and a null
    /// InvoiceNumber does not set it either. Warn is computed on every read, so a with-copy that
    /// flips any flag updates it.
    /// </summary>
    public bool Warn => FiscalFailed || FiscalUnsupported || RegistryMissing || MovementFailed;
}
