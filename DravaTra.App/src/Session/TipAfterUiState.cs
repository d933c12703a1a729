using DravaTra.Money;

namespace DravaTra.App.Session;

/// <summary>
/// The state of the tips-after window over one receipt: the chosen target,
/// whether the window is open, and whether a request is running.
/// </summary>
public sealed record TipAfterUiState(TipAfterTarget? Target = null, bool Open = false, bool Busy = false);
