namespace DravaTra.App.Screens;

/// <summary>Which cash function the screen opens at.</summary>
public enum CashShiftEntry {
	/// <summary>Shift home: the state screen of today's cash day.</summary>
	Main,
	/// <summary>Opening wizard: chip row + till count of the opening float.</summary>
	Open,
	/// <summary>Pay-in from cash on hand + reason.</summary>
	PayIn,
	/// <summary>Pay-out from cash on hand + reason.</summary>
	PayOut,
	/// <summary>Drop: cash moved to the safe.</summary>
	Drop,
	/// <summary>Count: count phase + recommended chip row + reconciliation preview + close question.</summary>
	Close,
}

/// <summary>Virtual list row kinds : nav control, item and block header can share one.</summary>
internal enum VirtualRowKind {
	/// <summary>Pager nav control (size, shift button), not fixed to the row as data item.</summary>
	Nav,
	/// <summary>Category head line.</summary>
	Header,
	/// <summary>Line of non placed quick buttons.</summary>
	Tiles,
	/// <summary>
	/// A data row, unlike Nav, which is not fixed to a row as a data item.
	/// </summary>
	Item,
}
