namespace DravaTra.App.Session;

public enum BridgeTestOutcome {
	/// <summary>Hook found drawer, the drawer has opened.</summary>
	HasDevice,
	NoDevice,
	Unreachable,
	/// <summary>Other error: defective query broken, unsuccessful PC reply.</summary>
	Error,
	/// <summary>Pair certificate has changed after same loader: reinstallation is possible, the machine's own data is preserved.</summary>
	CertChanged,
}
