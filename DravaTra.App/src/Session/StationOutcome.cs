using System.Text.Json;
using System.Text.Json.Nodes;
namespace DravaTra.App.Session;

/// <summary>
/// Snapshot of an operation outcome: the op id, status, code, optional
/// revision, time, whether money was involved, and the raw acknowledgement
/// it was read from. The values are kept as they were received.
/// </summary>
public sealed record StationOutcome(
    string OpId,
    string Status,
    string Code,
    long? Revision,
    long At,
    bool Money,
    JsonObject Ack);
