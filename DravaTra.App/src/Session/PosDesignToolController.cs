using DravaTra.App.Design.Save;
using DravaTra.App.Design.Shell;

namespace DravaTra.App.Session;

/// <summary>
/// Which fiscal action is still running. Every value except None leaves the action button pending,
/// so only None should allow a new action.
/// </summary>
public enum FiscalErrorBusy {
	/// <summary>No open print job, no special mark.</summary>
	None,
	/// <summary>Tax machine retry is running the next, the action button is pending.</summary>
	Retry,
	/// <summary>A tax machine day is closed far, the action button is pending.</summary>
	Z,
	/// <summary>Tax machine operation cancellation is running, the action button is pending.</summary>
	Cancel,
	/// <summary>Tax machine has opened the state, the action button is pending.</summary>
	OpenShift,
}

/// <summary>Tone of the open hint: neutral info, warning without queue, broken queue.</summary>
public enum FiscalOpTone {
	/// <summary>Neutral info hint:the situation is clear, the terminal is ready to print.</summary>
	Ok,
	/// <summary>Warning hint: noticeable, but does not break delivery - there is no queue to print.</summary>
	Warning,
	/// <summary>Error hint: warning, for example queue or driver is broken.</summary>
	Error,
}

/// <summary>Way the printer token got from; the model action pulls a new token by the same way request went.</summary>
public enum FiscalOpVia {
	/// <summary>Station feature, the device is located next to the card terminal.</summary>
	Local,
	/// <summary>Provide LAN servers over the local network.</summary>
	Lan,
	/// <summary>Provide cloud sync.</summary>
	Cloud,
}
