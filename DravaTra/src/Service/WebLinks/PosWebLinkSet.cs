namespace DravaTra.Service.WebLinks;

/// <summary>A location's web links and the domains they may point at.</summary>
public sealed record PosWebLinkSet(IReadOnlyList<string> Domains, IReadOnlyList<PosWebLink> Links)
{
    public static PosWebLinkSet Empty { get; } = new([], []);
}
