using System.Text.Json;
using System.Text.Json.Nodes;

namespace Garvora.Auth;

/// <summary>The brand this device signed in with last: its domain and circuit.</summary>
public sealed record StickyContour(string BrandDomain, string Circuit);

/// <summary>
/// Which brand's cloud this device belongs to when nobody is signed in: the current brand record's
/// domain, the last domain an update resolved and the brand of the last sign-in (<c>contour.json</c>).
/// </summary>
public sealed class BrandContour(string path, Func<BrandInfo> brand)
{
    private readonly object _gate = new();

    /// <summary>The current brand record's domain; null when it names none.</summary>
    public string? BrandDomain => brand().Domain is { Length: > 0 } d ? d : null;

    public string? LastBrandDomain => Read()?["last"]?.GetValue<string>();

    public StickyContour? Sticky =>
        Read()?["sticky"] is JsonObject s && s["brandDomain"]?.GetValue<string>() is { Length: > 0 } d
            ? new StickyContour(d, s["circuit"]?.GetValue<string>() ?? "") : null;

    public void SaveLastBrandDomain(string domain) => Update(o => o["last"] = domain);

    /// <summary>Pins the current brand as the device's contour (after a sign-in).</summary>
    public void Stick()
    {
        if (BrandDomain is not { } d) return;
        Update(o => o["sticky"] = new JsonObject { ["brandDomain"] = d, ["circuit"] = brand().Circuit.ToString() });
    }

    private JsonObject? Read()
    {
        lock (_gate)
        {
            try { return File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)) as JsonObject : null; }
            catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException) { return null; }
        }
    }

    private void Update(Action<JsonObject> change)
    {
        var o = Read() ?? new JsonObject();
        change(o);
        lock (_gate)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
            File.WriteAllText(path, o.ToJsonString());
        }
    }
}
