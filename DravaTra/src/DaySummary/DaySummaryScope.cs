namespace DravaTra.DaySummary;

/// <summary>
/// Whose day the summary counts: the viewer's own receipts, or the whole location (the day
/// summary proper, also named <see cref="Day"/> and <see cref="All"/> by the print route).
/// </summary>
public enum DaySummaryScope { Mine, Location, Day = Location, All = Location }

/// <summary>What the viewer may see: the whole location, and whether amounts are hidden (blind close for cashiers).</summary>
public sealed record DaySummaryAccess(bool CanLocation, bool HideMoney);
