using System.Globalization;
using System.Text.Json.Nodes;
using DravaTra.UpdateStatus;

namespace DravaTra.Data;

/// <summary>The update block of the register's report to the registers list.</summary>
public static class PosUpdateReport
{
    /// <summary>
    /// The running and the offered version, the stage, the failure, and when the last check was and
    /// how many minutes ago; null without a report.
    /// </summary>
    public static JsonObject? Block(UpdateReport? r, DateTimeOffset now) => r is null ? null : new JsonObject
    {
        ["current"] = r.Current, ["available"] = r.Available, ["stage"] = r.Stage.ToString(), ["failure"] = r.Failure?.ToString(),
        ["checkedAt"] = r.CheckedAt?.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture),
        ["checkedMinutesAgo"] = r.CheckedAt is { } at ? (long)Math.Max(0, (now - at).TotalMinutes) : null,
    };
}
