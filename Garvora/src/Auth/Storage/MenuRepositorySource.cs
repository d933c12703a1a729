using Garvora.Orders.Hall;

namespace Garvora.Auth.Storage;

/// <summary>The order controller's menu source over <see cref="MenuRepository"/>: the kept menu at once, then the fresh one.</summary>
public sealed class MenuRepositorySource(MenuRepository menus)
{
    public Task<CdnMenu?> PeekAsync(string locationId, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        return Task.FromResult(menus.Peek(locationId));
    }

    public Task<CdnMenu?> FetchAsync(string locationId, CancellationToken ct = default) => menus.FetchAsync(locationId, ct);
}
