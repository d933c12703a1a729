namespace DravaTra.Card;

/// <summary>
/// The card charge sheet as data: title, lines (small ones are captions), buttons, a spinner, whether the cashier
/// may close it (<see cref="Locked"/> keeps it open while money may be moving) and what closing it does.
/// </summary>
public sealed record CardChargeSheetView(
    string Title, IReadOnlyList<CardChargeSheetView.Line> Lines, IReadOnlyList<CardChargeSheetView.Button> Buttons,
    bool Progress, string? ProgressTestId, bool Locked, CardChargeAction? DismissAction)
{
    public sealed record Line(string Text, bool Small = false, string TestId = "");

    public sealed record Button(string Label, string TestId, CardChargeAction Action, bool Primary = false);
}
