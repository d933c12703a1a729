using System.Text.Json.Nodes;
using Garvora.Auth.Net;
using Garvora.Core.Support;
using Garvora.Orders.Data;

namespace Garvora.Auth.Orders;

/// <summary>
/// The account's live orders list. The list is read straight from the shared orders file (bypassing
/// every cache) and kept in the stale-while-revalidate store; when the cloud cannot be reached, the
/// kept list is served instead. A guest's personal data (name, phone) is not in the list: it is asked
/// for per order at <c>POST {ApiBase}/orders/pii</c>.
/// </summary>
public sealed class OrdersLiveList(
    SessionOrdersListAuth auth,
    SwrOrdersStore store,
    Func<CancellationToken, Task<string>> readDirect,
    AuthHttp http,
    ICoreLog log)
{
    public async Task<string> FetchAggregateTextAsync(CancellationToken ct = default)
    {
        try
        {
            var text = await readDirect(ct).ConfigureAwait(false);
            try { store.Save(text); }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { log.Warn("orders", "orders list not kept", ex); }
            return text;
        }
        catch (Exception ex) when (AuthHttp.IsNetwork(ex) && store.Peek() is { } kept)
        {
            log.Warn("orders", $"orders list from the kept copy ({kept.AgeMs / 1000} s old)", ex);
            return kept.Text;
        }
    }

    /// <summary>The kept list and its age, without the network; null when none is kept.</summary>
    public Task<(string Text, long AgeMs)?> PeekAggregateTextAgedAsync(CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        return Task.FromResult(store.Peek());
    }

    /// <summary>The guest's personal data of one order (<c>{"name","phone",…}</c>); null when the order has none.</summary>
    public async Task<JsonObject?> FetchOrderPiiAsync(string folder, string orderId, CancellationToken ct = default)
    {
        var url = (await auth.ApiBaseAsync(ct).ConfigureAwait(false)).TrimEnd('/') + "/orders/pii";
        var reply = await http.PostJsonAsync(url, new JsonObject { ["folder"] = folder, ["orderId"] = orderId },
            await auth.TokenAsync(ct).ConfigureAwait(false), ct).ConfigureAwait(false);
        if (reply.Status == 404) return null;
        if (!reply.IsSuccess) throw new HttpRequestException($"orders/pii: {reply.Status}", null, (System.Net.HttpStatusCode)reply.Status);
        return reply.Json?["pii"] as JsonObject ?? reply.Json;
    }
}
