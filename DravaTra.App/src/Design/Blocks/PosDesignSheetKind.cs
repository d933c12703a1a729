namespace DravaTra.App.Design.Blocks;

/// <summary>Which settings sheet a block click opens.</summary>
public enum PosDesignSheetKind {
	/// <summary>Full library: catalog and description.</summary>
	Catalog,
	/// <summary>Swap one entity: a list region of the chosen list.</summary>
	ListView,
	/// <summary>Screen zone: grid name and coordinate, relative only (resolver dependent).</summary>
	Geometry,
}
