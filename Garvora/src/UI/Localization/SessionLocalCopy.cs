using System.Collections.Concurrent;
using Garvora.Auth.Storage;
using Garvora.Core.Platform;
using Garvora.Core.Support;
using Garvora.Orders.Signals;
using Garvora.Platform.Paths;
using Garvora.UI.Strings;

namespace Garvora.UI.Localization;

/// <summary>
/// The session's port to the local copy: files are read and kept in the scope of whoever is on the register now
/// (<see cref="BindCurrentAsync"/> binds it after sign-in or a change of person). Without a bound scope nothing is read
/// or kept. A write that fails leaves the scope's newest generation damaged, so the register works from the last
/// intact one.
/// </summary>
public sealed class SessionLocalCopy(LocalCopy copy, PosSessionView view, ICoreLog? log = null) : ILocalCopyPort
{
    private readonly ConcurrentDictionary<string, long> _failedAt = new(StringComparer.Ordinal);
    private volatile string? _scope;

    /// <summary>The person scope bound now; null while no one is signed in.</summary>
    public string? Scope => _scope;

    /// <summary>Binds the scope of the saved sign-in (the register's person now); unbinds when there is none.</summary>
    public async Task BindCurrentAsync(CancellationToken ct = default)
    {
        var identity = await CacheIdentity.CurrentAsync(view, ct).ConfigureAwait(false);
        var scope = identity?.Key();
        if (scope != _scope) log?.Info("local-copy", scope is null ? "копия отвязана" : "копия привязана к сотруднику");
        _scope = scope;
    }

    /// <summary>The scope an identity reads a file of <paramref name="match"/> from; null for another owner's file.</summary>
    public string? ScopeFor(CacheIdentity identity, CopyDomainMatch match) =>
        string.Equals(identity.OwnerId, match.OwnerId, StringComparison.Ordinal) ? identity.Key() : null;

    /// <summary>
    /// The copy's working sets: per scope, the newest generation written (a failed write counts) and the newest intact
    /// one (the newest file kept).
    /// </summary>
    public Task<IReadOnlyList<WorkingSetInfo>> WorkingSetsAsync() => Task.Run<IReadOnlyList<WorkingSetInfo>>(() =>
        [.. copy.Scopes().Select(s => new WorkingSetInfo(s.Scope,
            Math.Max(s.NewestMs, _failedAt.GetValueOrDefault(s.Scope)), s.NewestMs))]);

    public LocalCopyFile? Read(string name) => _scope is { } scope ? copy.Get(scope, name) : null;

    public void Write(string name, string body, long fetchedAtMs)
    {
        if (_scope is not { } scope) return;
        try
        {
            copy.Put(scope, name, body, fetchedAtMs);
        }
        catch (Exception e)
        {
            _failedAt[scope] = fetchedAtMs;
            log?.Warn("local-copy", "файл не записан в копию: " + name, e);
            throw;
        }
    }
}
