namespace DravaTra.App.Design.Library;

/// <summary>Panel a modal shows above the library list.</summary>
public enum PosDesignLibFilter {
	/// <summary>Open list of all groups (design default).</summary>
	All,
	/// <summary>On-device hidden groups.</summary>
	Hidden,
	/// <summary>The client's own new ideas since the last visit.</summary>
	New,
	/// <summary>User's groups (only shown when there is at least one).</summary>
	Own,
}

public enum PosDesignLibOrder {
	Frequent,
	Sections,
}
