using System.Text.Json.Nodes;
using Garvora.Core.Models;
using Garvora.Core.Platform;
using Garvora.Core.Signal;
using Garvora.Core.Storage;
using Garvora.Core.Support;
using Garvora.Orders.Pay;
using Garvora.Platform.Paths;

namespace Garvora.Auth.Storage;

/// <summary>
/// Actions on orders: changes go out as order signals through the journal (so they survive being
/// offline), stamped with this register; the order's action log is read from the order-actions
/// bucket (<c>{folder}/{orderId}.actions.json</c>).
/// </summary>
public sealed class OrderActionsRepository(IS3Storing storage, Func<string> bucket, ISignalCommandSink signals, ICoreLog? log = null)
{
    /// <summary>The register stamped on every action; null until the session names it.</summary>
    public PosRegisterId? Register { get; set; }

    /// <summary>Changes fields of an order (<c>update</c> signal with the patch); the order's location is read from its folder.</summary>
    public async Task<SignalResult> UpdateOrderFieldsAsync(string folder, string orderId, JsonObject patch, CancellationToken ct = default)
    {
        var payload = new JsonObject { ["folder"] = folder, ["fields"] = patch.DeepClone() };
        if (Register is { } r) payload["register"] = new JsonObject { ["deviceId"] = r.DeviceId, ["deviceName"] = r.DeviceName };
        var location = CopyDomains.Classify(folder.TrimEnd('/') + "/" + orderId)?.LocationId ?? "";
        var result = await signals.SubmitAsync(new SignalCommand(new SignalTarget.Order(orderId, "update", folder), location, payload), ct)
            .ConfigureAwait(false);
        if (!result.Success) log?.Warn("orders", $"order {orderId} update refused: {result.Error}");
        return result;
    }

    /// <summary>The order's action log, oldest first; empty when it has none.</summary>
    public async Task<IReadOnlyList<JsonObject>> FetchActionsAsync(string folder, string orderId, CancellationToken ct = default)
    {
        var read = await CanonRead.ReadAsync(storage, bucket(), folder.TrimEnd('/') + "/" + orderId + ".actions.json", null, ct)
            .ConfigureAwait(false);
        if (read.Text is null) return read.State == Garvora.Sync.CopyState.MissingBlob ? [] : throw new IOException("order actions: neither the cloud nor a local copy");
        var node = JsonNode.Parse(read.Text);
        return (node as JsonArray ?? (node as JsonObject)?["actions"] as JsonArray ?? []).OfType<JsonObject>().ToList();
    }
}
