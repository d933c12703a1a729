namespace DravaTra.Service.AdScreen;

/// <summary>A pause of the ad screens: whether one is set, until when (null: until resumed), and why.</summary>
public sealed record AdPause(bool On, DateTimeOffset? Until, string? Reason)
{
    public static AdPause None { get; } = new(false, null, null);
}

/// <summary>One ad screen of the location: its name, whether it is switched on, its own pause and how many slides it shows.</summary>
public sealed record AdMonitorView(string Id, string Name, bool Enabled, AdPause Pause, int Slides);
