using System.Text.Json;
using Garvora.Auth.Session;
using Garvora.Core.Json;
using Garvora.Core.Models;
using Garvora.Core.Net;
using Garvora.Core.Session;
using Garvora.Core.Storage;

namespace Garvora.Orders.Data;

/// <summary>
/// The account's people (<c>users/{owner}/staff/employees.json</c> in the data bucket): read from the cloud, the
/// local copy standing in when the cloud cannot be reached; a read is reused for a minute.
/// </summary>
public sealed class StaffRepository(IS3Storing storage, SessionManager sessions)
{
    private const long ReuseMs = 60_000;
    private readonly Lock _gate = new();
    private (string Owner, long At, IReadOnlyList<EmployeeEntry> List)? _last;

    public async Task<IReadOnlyList<EmployeeEntry>> EmployeesAsync(CancellationToken ct)
    {
        var owner = await sessions.CurrentOwnerIdAsync(ct).ConfigureAwait(false);
        lock (_gate)
            if (_last is { } last && last.Owner == owner && Environment.TickCount64 - last.At < ReuseMs) return last.List;
        var bucket = sessions.Brand.DataBucket;
        var key = "users/" + owner + "/staff/employees.json";
        string? text;
        try { text = await storage.DownloadTextAsync(bucket, key, ct).ConfigureAwait(false); }
        catch (Exception ex) when ((ex is HttpRequestException or IOException or TimeoutException)
                                   && storage.CachedCopy(bucket, key)?.Body is not null)
        {
            text = storage.CachedCopy(bucket, key)!.Body;
        }
        IReadOnlyList<EmployeeEntry> list;
        try { list = GarvoraJson.Deserialize<EmployeesIndex>(text)?.Employees ?? []; }
        catch (JsonException) { list = []; }
        lock (_gate) _last = (owner, Environment.TickCount64, list);
        return list;
    }

    /// <summary>
    /// Who is signed in: the staff list's name before the token's, "—" when neither has one; without a role in
    /// the token the account's own owner is <c>owner</c>.
    /// </summary>
    public static StaffIdentity Resolve(string sub, string ownerId, EmployeeEntry? entry, string? claimedName, string? role) =>
        new(sub,
            !string.IsNullOrWhiteSpace(entry?.Name) ? entry.Name.Trim() : !string.IsNullOrWhiteSpace(claimedName) ? claimedName.Trim() : "—",
            !string.IsNullOrWhiteSpace(role) ? role : sub == ownerId ? "owner" : null);

    /// <summary>
    /// The signed-in person from the current ID token and the staff list: the name from the list, else the token's
    /// name, else the part of the e-mail before <c>@</c>; the name counts as a person's when the list has it or it
    /// is not the e-mail part.
    /// </summary>
    public async Task<StaffIdentity> IdentityAsync(CancellationToken ct)
    {
        var token = await sessions.CurrentIdTokenAsync(ct).ConfigureAwait(false);
        var sub = Jwt.Claim(token, "sub") is { Length: > 0 } s ? s : throw new InvalidOperationException("ID token without sub");
        var entry = (await EmployeesAsync(ct).ConfigureAwait(false)).FirstOrDefault(e => e.Sub == sub);
        var email = Jwt.Claim(token, "email");
        var at = email?.IndexOf('@') ?? -1;
        var local = at > 0 ? email![..at] : null;
        var id = Resolve(sub, SessionClaims.OwnerId(token) ?? sub, entry,
            Jwt.Claim(token, "name") is { Length: > 0 } n ? n : local,
            Jwt.Claim(token, "custom:role") is { Length: > 0 } r ? r : null);
        var mail = local is not null && string.Equals(id.Name, local, StringComparison.OrdinalIgnoreCase);
        return id with { IsPersonName = !string.IsNullOrWhiteSpace(entry?.Name) || (id.Name != "—" && !mail) };
    }
}
