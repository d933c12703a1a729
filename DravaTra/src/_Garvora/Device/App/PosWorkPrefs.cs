using System.Text.Json.Nodes;
using DravaTra.Catalog;

namespace Garvora.Device.App;

/// <summary>Reads the work-mode values of the register's preferences file.</summary>
public static class PosWorkPrefs
{
    /// <summary>
    /// The stored sound choice: <c>scans</c>, <c>errors</c>, <c>off</c> (older files: <c>true</c>
    /// for scans, <c>false</c> for off); anything else is no choice.
    /// </summary>
    public static PosFeedbackSound? SoundOf(JsonNode? stored) => stored switch
    {
        JsonValue v when v.TryGetValue<bool>(out var on) => on ? PosFeedbackSound.Scans : PosFeedbackSound.Off,
        JsonValue v when v.TryGetValue<string>(out var s) => s.Trim().ToLowerInvariant() switch
        {
            "scans" or "onscans" => PosFeedbackSound.Scans,
            "errors" or "onerrors" => PosFeedbackSound.Errors,
            "off" => PosFeedbackSound.Off,
            _ => null,
        },
        _ => null,
    };
}
