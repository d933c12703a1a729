namespace DravaTra.App.Design.Save;

public enum PosDesignFreshness {
	/// <summary>No backup since the last design change (possibly none since the load).</summary>
	Fresh,
	/// <summary>No design change since the backup; the list was already backed up.</summary>
	Idle,
	/// <summary>Saving the design file failed; the in-memory design is copied locally.</summary>
	Stale,
	Hidden,
}

public enum PosDesignSaveNext {
	/// <summary>
	/// Nothing follows; every other value names a step the operator still has to take.
	/// </summary>
	Done,
	/// <summary>Conflict: another operator waits before a double save.</summary>
	Conflict,
	/// <summary>License size limit.</summary>
	Limit,
	/// <summary>Cloud may return after a brief interruption (connection break, server timeout): the cashier presses the button again.</summary>
	Retry,
	/// <summary>Server rejected repeating the press will not help: draft stays in memory.</summary>
	Rejected,
}
