using DravaTra.App.Design.Commands;

namespace DravaTra.App.Session;

/// <summary>Side panel applying edits to the state, the form is attached to the screen object being edited.</summary>
public enum BarcodeBindStep {
	/// <summary>Product or gift A form is open, any row can be checked to open the confirmation for that row.</summary>
	Pick,
	/// <summary>Destination row has been checked: confirming touching the screen means swapping the correction owner.</summary>
	Confirm,
	/// <summary>Successful response from the store: the caption shows the product name (provided the product exists).</summary>
	Done,
	Undone,
	NewItem,
}
