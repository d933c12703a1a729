namespace DravaTra.Service.AdScreen;

/// <summary>How long an ad-screen pause or exclusion lasts: until undone by hand, an hour, or the rest of the day (in the pickers' order).</summary>
public enum AdDuration
{
    Manual,
    Hour,
    Day,
}
