namespace DravaTra.Money.NetworkReturn;

/// <summary>A network receipt search: the sales found, the locations that did not answer, and whether the list was cut.</summary>
public sealed record NetworkLookupResult(IReadOnlyList<NetworkMatch> Matches, IReadOnlyList<string> Failed, bool Truncated);
