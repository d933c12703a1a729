namespace Garvora.Core.Models;

/// <summary>Who is signed in on the register: the person's sub, display name and role.</summary>
public sealed record StaffIdentity(string Sub, string? Name, string? Role);
