namespace DravaTra.App.Design.Commands;

/// <summary>Which kind of screen piece a command targets (display pluralization target).</summary>
public enum PosDesignTargetKind {
	/// <summary>Target command.</summary>
	Command,
	/// <summary>Target numpad key.</summary>
	PadKey,
	/// <summary>Target tile or button the operator placed themselves.</summary>
	OwnButton,
	/// <summary>Target block.</summary>
	Block,
	/// <summary>
	/// Any target that is not one of the kinds above.
	/// </summary>
	Other,
}
