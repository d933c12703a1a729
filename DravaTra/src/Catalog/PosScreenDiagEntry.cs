namespace DravaTra.Catalog;

/// <summary>A screen diagonal typed in by hand, in inches, and where it was entered (<c>device</c>, <c>phone</c>, <c>cloud</c>).</summary>
public sealed record PosScreenDiagEntry(double In, string Via);
