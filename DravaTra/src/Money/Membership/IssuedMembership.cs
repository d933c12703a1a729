namespace DravaTra.Money.Membership;

/// <summary>A membership the server issued: its code (shown once), the code's last four and the last day it is valid.</summary>
public sealed record IssuedMembership(string Code, string Last4, string? ExpiresAt = null);
