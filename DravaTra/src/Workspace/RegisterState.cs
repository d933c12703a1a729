using DravaTra.Data;

namespace DravaTra.Workspace;

/// <summary>The register's service state as the workspace sees it.</summary>
public static class RegisterState
{
    /// <summary>In service: neither locked remotely nor retired.</summary>
    public const PosRegisterState Open = PosRegisterState.None;
}
