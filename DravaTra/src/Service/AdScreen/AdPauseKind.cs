namespace DravaTra.Service.AdScreen;

/// <summary>A pause with no end, or one until a given time.</summary>
public enum AdPauseKind
{
    Forever,
    Until,
}
