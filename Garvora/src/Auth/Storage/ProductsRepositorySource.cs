using System.Text.Json.Nodes;

namespace Garvora.Auth.Storage;

/// <summary>The order controller's product source over <see cref="ProductsRepository"/>: the kept catalogue at once, then the fresh one.</summary>
public sealed class ProductsRepositorySource(ProductsRepository products)
{
    public Task<IReadOnlyDictionary<string, JsonObject>?> PeekAsync(CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        return Task.FromResult(products.Peek());
    }

    public async Task<IReadOnlyDictionary<string, JsonObject>?> FetchAsync(CancellationToken ct = default) =>
        await products.FetchAsync(ct).ConfigureAwait(false);
}
