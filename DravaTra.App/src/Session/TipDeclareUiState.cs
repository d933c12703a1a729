using DravaTra.Money;

namespace DravaTra.App.Session;

/// <summary>State of the optional tip-declaration mini-sheet.</summary>
public sealed record TipDeclareUiState(
    bool Open = false,
    bool Loading = false,
    bool Busy = false,
    string Name = "",             // the person the tip is declared for
    WorkShift? Shift = null,      // the staff shift the tip belongs to
    string ShiftDate = "",        // its business date
    string Text = "",             // free-text amount (numpad-filled)
    string? Error = null);        // inline rejection / save failure
