namespace DravaTra.Remote.Identify;

/// <summary>An identify request from the admin side: the number to show (the one on the admin's sheet), the name under it, and how long it stays up once shown.</summary>
public sealed record PosIdentifyRequest(string Id, int N, string Name, TimeSpan Ttl);
