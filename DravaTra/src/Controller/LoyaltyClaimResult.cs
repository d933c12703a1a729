namespace DravaTra.Controller;

/// <summary>What a loyalty claim earned the guest: points and stamps, or pending when the program credits them later.</summary>
public sealed record LoyaltyClaimResult(int Points, int Stamps, bool Pending);
