namespace Garvora.Core.ScreenLock;

/// <summary>How the OS itself locks this workstation: not at all, the app as the user's shell (<c>pos-lock.ps1</c>), or an assigned-access kiosk (<c>kiosk-lock.ps1</c>).</summary>
public enum ScreenOsLockMode { Off, Shell, Kiosk }

/// <summary>The OS lock as the lock scripts record it (registry <c>HKLM\SOFTWARE\Garvora\Pos</c>: <c>OsLock</c>, <c>Account</c>).</summary>
public static class ScreenOsLock
{
    /// <summary>
    /// The mode in force for <paramref name="currentUser"/>: the recorded mode when the lock was set up
    /// for that account (or for any account when none is recorded); Off otherwise or for an unknown value.
    /// </summary>
    public static ScreenOsLockMode Parse(string? value, string? account, string currentUser)
    {
        if (!string.IsNullOrWhiteSpace(account)
            && !string.Equals(Strip(account), Strip(currentUser), StringComparison.OrdinalIgnoreCase))
            return ScreenOsLockMode.Off;
        return value?.Trim().ToLowerInvariant() switch
        {
            "shell" => ScreenOsLockMode.Shell,
            "kiosk" => ScreenOsLockMode.Kiosk,
            _ => ScreenOsLockMode.Off,
        };
    }

    /// <summary>The mode as the scripts and the log write it.</summary>
    public static string Wire(ScreenOsLockMode mode) => mode switch
    {
        ScreenOsLockMode.Shell => "shell",
        ScreenOsLockMode.Kiosk => "kiosk",
        _ => "off",
    };

    /// <summary>An account may be recorded as <c>MACHINE\user</c>; only the user part is compared.</summary>
    private static string Strip(string account) => account.Trim()[(account.Trim().LastIndexOf('\\') + 1)..];
}
