namespace DravaTra.App.Design.Shell;

/// <summary>How the design invitation confirmed itself.</summary>
public enum PosDesignApproval {
	/// <summary>Confirmed without answer: licensed employee with barrier rights, the name and key on screen.</summary>
	None,
	/// <summary>Drawer hook failed; the cashier confirms with a numpad pin.</summary>
	Pin,
	Remote,
}

public enum PosDesignDirection {
	Left,
	Right,
	Up,
	Down,
}

/// <summary>How the operator reached the design mode.</summary>
public enum PosDesignVia {
	/// <summary>Main menu item.</summary>
	Menu,
	/// <summary>Design command card, full screen, client operator App.</summary>
	Command,
	/// <summary>Key sequence, full screen screen.</summary>
	Keys,
	/// <summary>Banner click in opt-in.</summary>
	SafeBanner,
}

/// <summary>
/// Result of trying to enter design mode. The two Blocked values refuse entry outright, and Open is
/// the only value that opens the design without asking anything.
/// </summary>
public enum PosDesignEntryStep {
	/// <summary>Active payment/card process: interrupting is not allowed.</summary>
	BlockedPayment,
	/// <summary>Paper printer master station: interrupting is not allowed.</summary>
	BlockedDevice,
	/// <summary>Direct step to settings sheet library.</summary>
	Sheet,
	SheetLocked,
	/// <summary>Direct step to resume confirmation: unsaved design change with full screen settings sheet.</summary>
	Unsaved,
	Resume,
	/// <summary>Nothing to ask: the design opens.</summary>
	Open,
}

/// <summary>How the ESC button behaves in the design mode.</summary>
public enum PosDesignEscStep {
	/// <summary>a settings sheet is open: ESC closes the sheet.</summary>
	CloseSheet,
	/// <summary>Finger in transit: ESC cancels the placement.</summary>
	CancelPlace,
	/// <summary>Selected screen item: ESC clears the choice.</summary>
	ClearSelection,
	/// <summary>No unsaved changes: exit without dialog.</summary>
	ExitNow,
	/// <summary>Unsaved changes: confirmation dialog.</summary>
	AskExit,
}

/// <summary>How a design mode run ended.</summary>
public enum PosDesignExitOutcome {
	/// <summary>File saved with a new identifier.</summary>
	Saved,
	/// <summary>File saved locally, copying to sync failed.</summary>
	SavedLocal,
	/// <summary>Save denied (framework, file size limit): the screen stays, the design is draft.</summary>
	Denied,
	/// <summary>No design file: nothing to save.</summary>
	NoFile,
	/// <summary>Saving postponed: another operator used the file after loading.</summary>
	Deferred,
	/// <summary>
	/// The run ended without saving the draft.
	/// </summary>
	Discarded,
	/// <summary>Saving failed at automatic exit; the properties will return to the device again at the next launch.</summary>
	AutoDeferred,
	/// <summary>Saving failed at exit; the properties will return to the device again at the next launch.</summary>
	Failed,
}
