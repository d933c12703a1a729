
namespace DravaTra.App.Session;

/// <summary>
/// What the pos screenshots look like while a fiscal machine failure is on the terminal's screen.
///
/// <see cref="Guide"/> is the whole content of the screen — one card, exactly like the key-load
/// and license failures (<see cref="FiscalFailureGuide"/> owns the wording). Everything else is
/// the render state of the two buttons living in that card: the live progress name of each while
/// it is running, the bundle's proof that a full Z has already shipped (so a retry never opens a
/// second shift), and the bill the bundle already printed (retried before anything else). The
/// state lives in <see cref="PosSession"/>, because the fallback send has to observe that the
/// bundle is gone — i.e. across screens.
/// </summary>
public sealed record FiscalErrorUiState
{
    /// <summary>The card to show.</summary>
    public required FiscalFailureGuide Guide { get; init; }

    /// <summary>Which control is running, and its live progress name.</summary>
    public FiscalErrorBusy Busy { get; init; } = FiscalErrorBusy.None;

    /// <summary>The receipt the Z has already shipped for this failure (7.116).</summary>
    public string? ZDone { get; init; }

    /// <summary>True when the programme proved over the wire that no shift is open — a no-brainer
    /// retry would get 6 312 again and add nothing, so the retry is disabled rather than fired.</summary>
    public bool ZTaken { get; init; }

    /// <summary>The typed diagnosis of the open-Z send the failure belongs to —
    /// <see cref="FiscalErrorTexts"/> turns it before display (OF-103). Null after a live retry,
    /// which speaks for itself.</summary>
    public ZRetryStage? ZIssue { get; init; }

    /// <summary>The close bill the bundle already printed — retried before the Z (7.116).</summary>
    public string? Printed { get; init; }

    /// <summary>True once the screen should go on its own — a shift opened from the error card
    /// while a cash sale was waiting, and that sale's bill is printing: the bill is the receipt,
    /// no answer is on — except when the shift's own bill printing failed.</summary>
    public bool Done { get; init; }

    /// <summary>The one sale is still waiting, still open: its bill lost the printer and its
    /// cancel has not been accepted — the screen stays and the cancel is retried. False once the
    /// bill printed or the sale is cancelled.</summary>
    public bool CancelFailed { get; init; }

    /// <summary>How many cancel sends the one held sale has had — the first click cancels at once,
    /// the second one must ask first (7.116).</summary>
    public int CancelTries { get; init; }

    /// <summary>The shift-open the error card retried failed — a machine message the caller
    /// values as disconnection, so the screen says «opening failed» instead of «disconnected».
    /// False again as soon as the next retry starts.</summary>
    public bool OpenShiftFailed { get; init; }
}
