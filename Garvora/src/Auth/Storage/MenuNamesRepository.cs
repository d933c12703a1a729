using Garvora.Auth.Session;
using Garvora.Core.Json;
using Garvora.Core.Models;
using Garvora.Core.Storage;

namespace Garvora.Auth.Storage;

/// <summary>Names of menu items and options (<c>users/{owner}/menu-names.json</c>), kept after the first read for <see cref="Fresh"/>.</summary>
public sealed class MenuNamesRepository(IS3Storing storage, SessionManager sessions, Func<DateTimeOffset>? now = null)
{
    public const string File = "menu-names.json";
    public static readonly TimeSpan Fresh = TimeSpan.FromMinutes(5);
    private readonly Func<DateTimeOffset> _now = now ?? (() => DateTimeOffset.UtcNow);
    private (MenuNames Names, DateTimeOffset At)? _last;

    /// <summary>The names; read again once <see cref="Fresh"/> has passed or when <paramref name="force"/>d.</summary>
    public async Task<MenuNames> FetchAsync(bool force = false, CancellationToken ct = default)
    {
        if (!force && _last is { } l && _now() - l.At < Fresh) return l.Names;
        var names = await OwnerFiles.ReadAsync(storage, sessions, File, t => GarvoraJson.Deserialize<MenuNames>(t) ?? new MenuNames(),
            new MenuNames(), ct).ConfigureAwait(false);
        _last = (names, _now());
        return names;
    }
}
