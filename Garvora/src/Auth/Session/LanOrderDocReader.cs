using Garvora.Core.Support;

namespace Garvora.Auth.Session;

/// <summary>Order documents (details and payments) the location's LAN bridge holds.</summary>
public interface ILanOrderDocs
{
    /// <summary>The order's document; null when the bridge does not have it.</summary>
    Task<string?> ReadAsync(string orderId, CancellationToken ct);
}

/// <summary>Reads an order document from the LAN bridge first, within a time limit, then from the cloud.</summary>
public sealed class LanOrderDocReader(Func<ILanOrderDocs?> docs, ICoreLog? log, int timeoutMs)
{
    public async Task<string> ReadAsync(string orderId, Func<CancellationToken, Task<string>> cloud, CancellationToken ct)
    {
        if (docs() is { } lan)
        {
            using var limit = CancellationTokenSource.CreateLinkedTokenSource(ct);
            limit.CancelAfter(timeoutMs);
            try
            {
                if (await lan.ReadAsync(orderId, limit.Token).ConfigureAwait(false) is { } text) return text;
            }
            catch (Exception ex) when (!ct.IsCancellationRequested && ex is OperationCanceledException or IOException or HttpRequestException or TimeoutException)
            {
                log?.Info("lan", $"order {orderId} from the bridge: {ex.GetType().Name}, the cloud is asked");
            }
        }
        return await cloud(ct).ConfigureAwait(false);
    }
}
