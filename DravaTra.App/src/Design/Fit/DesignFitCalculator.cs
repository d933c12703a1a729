namespace DravaTra.App.Design.Fit;

public enum PosDesignViewKind {
	/// <summary>
	/// The whole screen, as opposed to the single list region of List.
	/// </summary>
	Screen,
	/// <summary>Single list region; line size and the inner padding also drop out of the list.</summary>
	List,
}

/// <summary>Orientation of the numpad next to it in the idle-cart mode.</summary>
public enum PosDesignLayoutMode {
	/// <summary>Too small window: self size and centered.</summary>
	TooSmall,
	/// <summary>Narrow window: numpad below, stretched to the full width.</summary>
	Narrow,
	/// <summary>Medium window: numpad below, code and render center.</summary>
	Medium,
	/// <summary>Wide window: numpad next to the idle cart, side by side.</summary>
	Wide,
}

/// <summary>Where the floating option panel attached to the object is placed.</summary>
public enum PosDesignPanelPlacement {
	/// <summary>Fits below the object, under the work surface row if needed.</summary>
	Bottom,
	/// <summary>Container tile only when it does not fit below: under the object.</summary>
	Near,
	/// <summary>Idle-cart interior button, provided one of the sides has room: beside the object.</summary>
	Side,
}

public enum PosDesignWarningKind {
	Overflow,
	Small,
	/// <summary>No item is in the layout: the draft does not grow unboundedly.</summary>
	SizeUnknown,
}
