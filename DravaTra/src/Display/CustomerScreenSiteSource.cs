using System.Text.Json.Nodes;

namespace DravaTra.Display;

/// <summary>
/// Where the customer screen's settings come from: the site's section (<c>customerScreen</c>) and the workspaces'
/// own (<c>workspaces.{id}.design.customerScreen</c>), each with platform overrides (<c>platforms.{platform}</c>).
/// </summary>
public sealed class CustomerScreenSiteSource
{
    /// <summary>The settings that apply: the section cleaned (null: none, the screen as before), whether the site turns it on (null: it says nothing) and whose they are (<c>workspace</c>, <c>site</c>, <c>none</c>).</summary>
    public sealed record Resolved(CustomerScreenConfig? Config, bool? Enabled, string Source);

    private readonly JsonObject? _site;
    private readonly JsonObject? _workspaces;

    private CustomerScreenSiteSource(JsonObject? site, JsonObject? workspaces)
    {
        _site = site;
        _workspaces = workspaces;
    }

    /// <summary>No settings at all.</summary>
    public static CustomerScreenSiteSource Empty { get; } = new(null, null);

    /// <summary>The settings of a settings document (or appearance) holding <c>customerScreen</c> and, optionally, <c>workspaces</c>.</summary>
    public static CustomerScreenSiteSource Read(JsonObject? root) =>
        root is null ? Empty : new((root["customerScreen"] as JsonObject)?.DeepClone() as JsonObject, (root["workspaces"] as JsonObject)?.DeepClone() as JsonObject);

    /// <summary>The site's section itself, as the view settings carry it.</summary>
    public static implicit operator CustomerScreenSiteSource(JsonObject? section) =>
        section is null ? Empty : new((JsonObject)section.DeepClone(), null);

    /// <summary>The settings for <paramref name="workspaceId"/> on <paramref name="platform"/>: the workspace's own when it has them, else the site's.</summary>
    public Resolved Resolve(string? workspaceId, string platform)
    {
        var own = workspaceId is null ? null : _workspaces?[workspaceId]?["design"]?["customerScreen"] as JsonObject;
        var (section, source) = own is not null ? (own, "workspace") : _site is not null ? (_site, "site") : (null, "none");
        if (section is null) return new Resolved(null, null, source);
        var merged = (JsonObject)section.DeepClone();
        if (section["platforms"]?[platform] is JsonObject overrides)
            foreach (var (key, value) in overrides) merged[key] = value?.DeepClone();
        var config = CustomerScreenRules.Sanitize(merged);
        return new Resolved(config, config?.Enabled, source);
    }
}
