using DravaTra.App.Session;
using DravaTra.Data;
using DravaTra.Money;

namespace DravaTra.App.Screens;

/// Pure derivations for the shift block's enabled states.
public static class PosRenderInputs
{
    /// (closeEnabled, resetEnabled) for the shift block.
    public static (bool Close, bool Reset) ShiftCommands(CashShiftUiState s) =>
        (s.HasOpenShift, s.Busy);
}
