using System.Text.Json.Nodes;
using Garvora.Platform;

namespace DravaTra.Scale;

/// <summary>The weigh sheet's device preference: whether a stable weight confirms by itself (on until turned off), in <c>weigh-prefs.json</c> of the register's data folder.</summary>
public static class PosWeighDevicePrefs
{
    private static string FilePath => Path.Combine(WindowsAppPaths.For("Pos").Root, "weigh-prefs.json");

    public static bool LoadAuto()
    {
        try
        {
            return !File.Exists(FilePath)
                || (JsonNode.Parse(File.ReadAllText(FilePath))?["autoConfirm"] is not JsonValue v || !v.TryGetValue<bool>(out var on) || on);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or System.Text.Json.JsonException) { return true; }
    }

    /// <summary>Saves the choice; a failed write keeps the old one without troubling the cashier.</summary>
    public static void SaveAuto(bool on)
    {
        try { File.WriteAllText(FilePath, new JsonObject { ["autoConfirm"] = on }.ToJsonString()); }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
    }
}
