namespace DravaTra.ManagerAssist;

/// <summary>Manager-call rules.</summary>
public static class ManagerAssistLogic
{
    /// <summary>After a call went out, the register waits this long before it can call again.</summary>
    public static readonly TimeSpan Cooldown = TimeSpan.FromSeconds(60);
}
