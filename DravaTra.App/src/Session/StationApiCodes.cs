/*
 * Gathers lowercase snake_case codes as public const strings. Because they are const, each value
 * is compiled into every assembly that reads it, so changing a spelling needs those callers
 * rebuilt. Comparing a string with == is ordinal and case-sensitive, so "Rejected" would not match
 * Rejected.
 */
namespace DravaTra.App.Session;

public static class StationApiCodes
{
    public const string Committed = "committed";
    public const string Rejected = "rejected";
    public const string Conflict = "conflict";
    public const string Retry = "retry";
    public const string StationDisabled = "station_disabled";
    public const string StationManaged = "station_managed";
    /// <summary>
    /// Six constants share the pair_ prefix, from PairNotConfirmed through PairUnknown.
    /// </summary>
    public const string PairNotConfirmed = "pair_not_confirmed";
    public const string PairTokenExpired = "pair_token_expired";
    public const string PairTokenUsed = "pair_token_used";
    public const string PairDeclined = "pair_declined";
    public const string PairCodeMismatch = "pair_code_mismatch";
    public const string PairUnknown = "pair_unknown";
    public const string DeviceRevoked = "device_revoked";
    public const string UnknownDevice = "unknown_device";
    public const string NotProvisioned = "not_provisioned";
    public const string StaffSessionRequired = "staff_session_required";
    /// <summary>
    /// The grant_ and pin_ codes come in twos: expired or stale, invalid or locked.
    /// </summary>
    public const string GrantExpired = "grant_expired";
    public const string GrantStale = "grant_stale";
    public const string PinInvalid = "pin_invalid";
    public const string PinLocked = "pin_locked";
    public const string StaffUnknown = "staff_unknown";
    public const string UnknownEntity = "unknown_entity";
    public const string UnknownKind = "unknown_kind";
    public const string ForbiddenScope = "forbidden_scope";
    public const string AuthorityEpochStale = "authority_epoch_stale";
    public const string OpIdReused = "op_id_reused";
    public const string StorageUnavailable = "storage_unavailable";
    public const string StationBusy = "station_busy";
    /// <summary>
    /// This NoBridge is a string, while StationMode.NoBridge is an enum value, and neither converts
    /// to the other implicitly.
    /// </summary>
    public const string NoBridge = "no_bridge";
    public const string Unreachable = "unreachable";
}
