namespace Garvora.Core.ScreenLock;

/// <summary>
/// Where a product keeps its workstation-lock settings in the OS: the registry key under HKLM
/// the lock scripts write (<c>OsLock</c>, <c>Account</c>), the scheduled task and the
/// <c>Run</c> entry that start it at sign-in, its service (if any), and its log category.
/// </summary>
public sealed record ScreenSystemIds(string RegistryRoot, string TaskName, string RunName, string? ServiceName, string LogSource);
