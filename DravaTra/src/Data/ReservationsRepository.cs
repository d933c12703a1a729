using System.Text.Json;
using System.Text.Json.Nodes;
using DravaTra.Sync;
using Garvora.Auth.Session;
using Garvora.Core.Json;
using Garvora.Core.Models;
using Garvora.Core.Signal;
using Garvora.Core.Storage;
using Garvora.Core.Support;
using Garvora.Orders.Hall;
using Garvora.Sync;

namespace DravaTra.Data;

/// <summary>
/// A location's reservations (<c>users/{owner}/locations/{loc}/reservations.json</c>: an array, or
/// <c>{"reservations":[…]}</c>). Changes go as <c>reservation</c> signals through the journal.
/// </summary>
public sealed class ReservationsRepository(IS3Storing storage, SessionManager sessions, ISignalCommandSink? signals = null, ICoreLog? log = null)
{
    public static string FileOf(string locationId) => "locations/" + locationId + "/reservations.json";

    /// <summary>The reservations, from the cloud or the local copy; throws when neither is there.</summary>
    public async Task<IReadOnlyList<Reservation>> FetchReservationsAsync(string locationId, CancellationToken ct = default)
    {
        var read = await ReadReservationsAsync(locationId, ct).ConfigureAwait(false);
        return read.Value ?? throw read.Error ?? new IOException(FileOf(locationId) + " unavailable");
    }

    public async Task<CopyRead<IReadOnlyList<Reservation>>> ReadReservationsAsync(string locationId, CancellationToken ct = default)
    {
        var read = await PosCanonRead.ReadOwnerFileAsync<IReadOnlyList<Reservation>>(storage, sessions, FileOf(locationId), [], Parse, null, ct)
            .ConfigureAwait(false);
        log?.Info("hall", $"reservations of {locationId}: {read.State} {read.Value?.Count}");
        return read;
    }

    /// <summary>The file's reservations; entries without an id are skipped.</summary>
    public static IReadOnlyList<Reservation> Parse(string text)
    {
        var node = JsonNode.Parse(text);
        var list = node as JsonArray ?? node?["reservations"] as JsonArray ?? [];
        return list.OfType<JsonObject>().Select(o => o.Deserialize<Reservation>(GarvoraJson.Options))
            .Where(r => r is { Id.Length: > 0 }).Select(r => r!).ToList();
    }

    /// <summary>Journals one change of a reservation (<c>create</c>, <c>update</c>, <c>status</c>, <c>table</c>).</summary>
    public Task<SignalResult> WriteAsync(string locationId, string reservationId, string action, JsonObject payload, CancellationToken ct = default) =>
        signals is null
            ? Task.FromResult(new SignalResult(false, "failed", null, "no_journal"))
            : signals.SubmitAsync(new SignalCommand(new SignalTarget.Entity("reservation", reservationId, action), locationId, payload), ct);
}
