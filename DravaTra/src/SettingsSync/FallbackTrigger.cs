namespace DravaTra.SettingsSync;

/// <summary>Moments the live settings layer checks for a change it may have missed while no push could reach it.</summary>
public static class FallbackTrigger
{
    /// <summary>The cloud socket connected again.</summary>
    public const string Reconnect = "reconnect";

    /// <summary>The window came back to the front.</summary>
    public const string WindowActivated = "window-activated";
}
