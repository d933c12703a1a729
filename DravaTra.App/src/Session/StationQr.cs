using System.Text.Json;
using System.Text.Json.Nodes;
namespace DravaTra.App.Session;

/// <summary>
/// Snapshot of a pairing QR: the pair id, pair URL, expiry, install URL and
/// target app, plus the raw message it was read from. The values are kept
/// as they were received.
/// </summary>
public sealed record StationQr(
    string PairId,
    string Url,
    long ExpiresAt,
    string InstallUrl,
    string App,
    JsonObject Wire);
