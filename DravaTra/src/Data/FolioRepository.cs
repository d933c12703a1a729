using System.Text.Json;
using System.Text.Json.Nodes;
using DravaTra.Hotel;
using DravaTra.Sync;
using Garvora.Auth.Session;
using Garvora.Core.Json;
using Garvora.Core.Models;
using Garvora.Core.Signal;
using Garvora.Core.Storage;
using Garvora.Core.Support;
using Garvora.Sync;

namespace DravaTra.Data;

/// <summary>
/// The account's hotel folios file (<c>users/{owner}/folios.json</c>); updates and card holds of a
/// folio go as <c>folio</c> signals through the journal, with the location's storage prefix.
/// </summary>
public sealed class FolioRepository(IS3Storing storage, SessionManager sessions, ISignalCommandSink? signals = null, ICoreLog? log = null)
{
    public const string File = "folios.json";

    /// <summary>The whole file (an empty object when the account has none); <see cref="CopyState.Failed"/> when unreadable.</summary>
    public async Task<CopyRead<JsonNode>> ReadAsync(CancellationToken ct = default)
    {
        var read = await PosCanonRead.ReadOwnerFileAsync<JsonNode>(storage, sessions, File, new JsonObject(),
            t => JsonNode.Parse(t) ?? new JsonObject(), null, ct).ConfigureAwait(false);
        log?.Info("hotel", "folios: " + read.State);
        return read;
    }

    public Task<SignalResult> WriteUpdateAsync(string? prefix, string locationId, string folioId, JsonObject update, CancellationToken ct = default) =>
        WriteAsync(locationId, folioId, "update", new JsonObject { ["prefix"] = prefix, ["update"] = update.DeepClone() }, ct);

    public Task<SignalResult> WriteHoldAsync(string? prefix, string locationId, string folioId, PosFolioHold hold, string by, CancellationToken ct = default) =>
        WriteAsync(locationId, folioId, "hold",
            new JsonObject { ["prefix"] = prefix, ["hold"] = JsonSerializer.SerializeToNode(hold, GarvoraJson.Options), ["by"] = by }, ct);

    private Task<SignalResult> WriteAsync(string locationId, string folioId, string action, JsonObject payload, CancellationToken ct) =>
        signals is null
            ? Task.FromResult(new SignalResult(false, "failed", null, "no_journal"))
            : signals.SubmitAsync(new SignalCommand(new SignalTarget.Entity("folio", folioId, action), locationId, payload), ct);
}
