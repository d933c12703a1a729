using Garvora.Sync.Autonomy;

namespace DravaTra.App.Session;

/// UI state for offline cashier sign-in with a local PIN.
public sealed record PosAutonomyUi
{
    /// True while a list is loading or one of buttons is in flight.
    public bool Busy { get; init; }

    /// Status line.
    public string? Message { get; init; }

    /// Error of list or approval.
    public string? Error { get; init; }

    /// Operator picked on a tile whose PIN is not confirmed yet.
    public PosOperator? Picked { get; init; }

    /// PIN text for this sub-dialog.
    public string Pin { get; init; } = "";

    /// Wrong-PIN message inside sub-dialog.
    public string? PinError { get; init; }
}
