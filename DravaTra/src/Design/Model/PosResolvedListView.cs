namespace DravaTra.Design.Model;

/// <summary>A list as a design sets it on a platform: its view, shown fields in order, sort and density.</summary>
public sealed record PosResolvedListView(string View, IReadOnlyList<string> Fields, string Sort, string Density);
