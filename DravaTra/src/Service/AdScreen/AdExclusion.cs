namespace DravaTra.Service.AdScreen;

/// <summary>An item taken off the ad screens: off every screen (<see cref="MonitorId"/> null) or one, until a time (null: until put back).</summary>
public sealed record AdExclusion(string ItemId, string? MonitorId, DateTimeOffset? Until, string? Reason);
