using System.Globalization;
using System.Text.Json.Nodes;
using DravaTra.Hardware;

namespace DravaTra.Data;

/// <summary>The device report (passport) of this register as the cloud keeps it: platform, app, machine, screens and window.</summary>
public static class PosDeviceReport
{
    /// <summary>Fields that move without the machine changing: when it was taken, and the window.</summary>
    public static readonly IReadOnlySet<string> Volatile = new HashSet<string>(StringComparer.Ordinal) { "at", "window" };

    public static JsonObject Build(PosDeviceSnapshot s, DateTimeOffset now) => new()
    {
        ["platform"] = s.Platform, ["app"] = s.App, ["appVersion"] = s.AppVersion, ["deviceClass"] = s.DeviceClass, ["form"] = s.Form,
        ["os"] = s.Os, ["osVersion"] = s.OsVersion, ["manufacturer"] = s.Manufacturer, ["model"] = s.Model,
        ["monitors"] = s.Count, ["extended"] = s.Extended,
        ["screens"] = new JsonArray(s.Screens.Select(x => (JsonNode)new JsonObject
        {
            ["w"] = x.Width, ["h"] = x.Height, ["scale"] = x.Scale, ["dpi"] = x.Dpi, ["touch"] = x.Touch, ["primary"] = x.Primary,
            ["role"] = x.Role, ["diagonal"] = x.Diagonal,
        }).ToArray()),
        ["window"] = s.Window is { } w ? new JsonObject { ["w"] = w.Width, ["h"] = w.Height, ["screen"] = w.Monitor, ["fullScreen"] = w.FullScreen } : null,
        ["at"] = now.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture),
    };

    /// <summary>The device kind: <c>posTerminal</c> (built-in touch screen) or <c>pc</c>; null without a report.</summary>
    public static string? Kind(JsonObject? report) => (string?)report?["deviceClass"];

    /// <summary>One line for the log: kind, form, app version and each screen.</summary>
    public static string Describe(JsonObject report)
    {
        var screens = (report["screens"] as JsonArray ?? []).OfType<JsonObject>().Select(s =>
            $"{(string?)s["role"]}:{(int?)s["w"]}x{(int?)s["h"]}@{((double?)s["scale"] ?? 1).ToString("0.##", CultureInfo.InvariantCulture)}"
            + ((bool?)s["touch"] == true ? "+touch" : "") + ((double?)s["diagonal"] is { } d ? " " + d.ToString("0.#", CultureInfo.InvariantCulture) + "in" : ""));
        return $"kind={Kind(report)} form={(string?)report["form"]} app={(string?)report["appVersion"]} os={(string?)report["os"]} {(string?)report["osVersion"]} screens=[{string.Join(", ", screens)}]";
    }

    /// <summary>The report without its volatile fields, as text to compare.</summary>
    public static string Essence(JsonObject report) =>
        new JsonObject(report.Where(p => !Volatile.Contains(p.Key)).Select(p => KeyValuePair.Create(p.Key, p.Value?.DeepClone()))).ToJsonString();
}
