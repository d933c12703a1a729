namespace Garvora.Core.Models;

/// <summary>Who is signed in on the register: the person's sub, display name and role.</summary>
public sealed record StaffIdentity(string Sub, string? Name, string? Role)
{
    /// <summary>The name is the person's own (from the staff list or a real name), not a stand-in such as the e-mail part.</summary>
    public bool IsPersonName { get; init; }
}
