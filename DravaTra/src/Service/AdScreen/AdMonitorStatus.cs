namespace DravaTra.Service.AdScreen;

/// <summary>What an ad screen does now: plays, is paused (itself or with the whole location), or is switched off.</summary>
public enum AdMonitorStatus
{
    Playing,
    Paused,
    Off,
}
