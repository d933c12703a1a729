using System.Globalization;
using Garvora.UI.Controls;

namespace DravaTra.Host;

/// <summary>A line and the quantity of it to move.</summary>
public sealed record LineMoveRef(string LineId, double Quantity);

/// <summary>
/// What the cashier picked on the move sheet: how much of each line moves (whole pieces; a fractional line moves whole)
/// and where to.
/// </summary>
public sealed class MoveSelection
{
    private readonly Dictionary<string, double> _qty = new(StringComparer.Ordinal);

    public MoveTarget? Target { get; set; }

    /// <summary>The quantity of a line picked to move.</summary>
    public double Of(string lineId) => _qty.GetValueOrDefault(lineId);

    /// <summary>The lines picked with their quantities.</summary>
    public IReadOnlyList<LineMoveRef> Refs => [.. _qty.Where(kv => kv.Value > 0).Select(kv => new LineMoveRef(kv.Key, kv.Value))];

    private static bool Whole(double q) => q >= 1 && Math.Abs(q - Math.Round(q)) < 1e-9;

    public bool CanInc(MovableLine l) => Of(l.LineId) < l.Quantity - 1e-9;

    public bool CanDec(MovableLine l) => Of(l.LineId) > 0;

    /// <summary>One piece more or less; a fractional line goes all or nothing.</summary>
    public void Step(MovableLine l, int delta)
    {
        var now = Of(l.LineId);
        var next = Whole(l.Quantity) ? Math.Clamp(now + delta, 0, l.Quantity) : delta > 0 ? l.Quantity : 0;
        if (next <= 0) _qty.Remove(l.LineId); else _qty[l.LineId] = next;
    }

    /// <summary>Confirm is open with something picked, a target chosen and nothing running.</summary>
    public bool CanConfirm(MoveLinesUi ui) => !ui.Busy && !ui.Loading && Target is not null && Refs.Count > 0;

    /// <summary>"2" or "0.35".</summary>
    public static string Format(double quantity) => quantity.ToString("0.###", CultureInfo.InvariantCulture);
}
