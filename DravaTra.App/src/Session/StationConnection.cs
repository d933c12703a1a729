using System.Collections.Generic;
using System.Linq;

namespace DravaTra.App.Session;

/// <summary>
/// Идентификация станции.
/// </summary>
public sealed record StationIdentity(
    string StationId, string OwnerId, string LocationId, string DeviceId,
    string KeyFp, long PairedAt);

/// <summary>
/// Снимок прав, выданных станцией: набор скоупов и срок действия.
/// </summary>
public sealed record StationGrant(
    string GrantId,
    long GrantEpoch,
    string ActorId, 
    IReadOnlyList<string> Scopes,
    long ExpiresAt)
{ 
    /// <summary>Есть ли указанное право.</summary>
    public bool Has(string scope) => Scopes.Contains(scope);
}

/// <summary>
/// Запись в журнале исходящих сводок. State: pending, committed, rejected, conflict.
/// </summary>
public sealed record StationOutgoing(
    string OpId, string Kind, string EntityId, string Envelope, long PreparedAt,
    string State, string Code, long? Revision)
{
    public const string Pending = "pending";
    public const string Committed = "committed";
    public const string Rejected = "rejected";
    public const string Conflict = "conflict";

    /// <summary>
    /// Only pending counts as open; committed, rejected and conflict are all closed here. The match
    /// is exact and case-sensitive.
    /// </summary>
    public bool Open => State == Pending;
}

/// <summary>Шаг станции: успех или ошибка с кодом и необязательным ответом.</summary>
public sealed record StationStep(bool Ok, string? Code, StationReply? Reply = null)
{
    /// <summary>
    /// Shared success with no code or reply. As a record, any new(true, null) compares equal to it.
    /// </summary>
    public static readonly StationStep Done = new(true, null);

    /// <summary>
    /// A failure always carries a code; the reply is optional.
    /// </summary>
    public static StationStep Fail(string code, StationReply? r = null) => new(false, code, r);
}
