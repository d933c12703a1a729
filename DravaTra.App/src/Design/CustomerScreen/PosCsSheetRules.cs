using System;
using System.Collections.Generic;
using System.Linq;
using DravaTra.Display;

namespace DravaTra.App.Design.CustomerScreen;

/// <summary>Customer screen sheet layout, focus chain, fit (no WPF).</summary>
public static class PosCsSheetRules
{
    public const double NarrowWidth = 560;
    public const double WideWidth = 1040;
    public const double WideFromShell = 900;
    public const double BoardMin = 120;
    public const double BoardMax = 300;
    public const double BoardNarrow = 150;
    /// <summary>From this body height on, the preview comes before the editing rows.</summary>
    public const double PreviewFirstFrom = 440;

    public const string UndoId = "pos-dm-cs-undo";
    public const string RedoId = "pos-dm-cs-redo";
    public const string SaveId = "pos-dm-cs-save";
    public const string ResetId = "pos-dm-cs-reset";

    /// <summary>560 dp below the wide shell width, else up to 1040 dp.</summary>
    public static double SheetWidth(double shellWidth) =>
        shellWidth >= WideFromShell ? Math.Min(WideWidth, shellWidth - 32) : NarrowWidth;

    /// <summary>
    /// A 900 shell gives an 868 sheet, so it gets two columns. The narrow 560 sheet never does.
    /// </summary>
    public static bool TwoColumns(double sheetWidth) => sheetWidth >= 867;

    /// <summary>Tall body: preview above editors. Short body: editors first.</summary>
    public static bool PreviewFirst(double bodyHeight) => bodyHeight >= PreviewFirstFrom;

    /// <summary>Keeps the phase unless the block is not shown in it; then the block's first phase.</summary>
    public static string PhaseAfterBlock(string phase, string blockId)
    {
        var b = CustomerScreenCatalog.Block(blockId);
        var ph = b?.Phases;
        // Unknown blocks and blocks with no phase list keep the current phase.
        return ph is { Count: > 0 } && !ph.Contains(phase) ? ph[0] : phase;
    }

    /// <summary>
    /// After a side change, any phase other than ticket or payment resets to ticket.
    /// </summary>
    public static string PhaseAfterSide(string phase) =>
        phase is "ticket" or "payment" ? phase : "ticket";

    public static IReadOnlyList<string> FocusCandidates(string id)
    {
        // The candidates are tried in order. The id itself comes first, then the opposite arrow of
        // the same row, then its show toggle.
        if (id.StartsWith("pos-dm-row-up-", StringComparison.Ordinal))
            return [id,
                "pos-dm-row-down-" + id["pos-dm-row-up-".Length..],
                "pos-dm-row-show-" + id["pos-dm-row-up-".Length..]];
        if (id.StartsWith("pos-dm-row-down-", StringComparison.Ordinal))
            return [id,
                "pos-dm-row-up-" + id["pos-dm-row-down-".Length..],
                "pos-dm-row-show-" + id["pos-dm-row-down-".Length..]];
        if (id is ResetId or RedoId) return [id, UndoId, SaveId];
        if (id == UndoId) return [id, RedoId, SaveId];
        return [id];
    }

    /// <summary>Trace: applied rule line + per-target pw,ph,iw,ih and fit (h/v + below).</summary>
    public static string FitLine(string layout,
        double sheetWidth, double sheetHeight, double target,
        IEnumerable<(string hit, double pw, double ph, double iw, double ih,
            bool fitsH, bool fitsV)> targets)
    {
        var list = targets.ToList();
        // The 0.5 allowance means that with a target of 44, a side of 43.6 does not count as small
        // but 43.4 does.
        var small = list.Count(t => Math.Min(t.iw, t.ih) < target - 0.5);
        return $"design.cs.fit layout={layout} sheet={Num(sheetWidth)}x{Num(sheetHeight)} min={Num(target)} "
            + $"targets={list.Count} hidden={list.Count(t => !t.fitsH)} small={small} "
            + string.Join(';', list.Select(t =>
                $"{t.hit}:{Num(t.pw)},{Num(t.ph)},{Num(t.iw)},{Num(t.ih)},{(t.fitsH ? "v" : "h")}{(t.fitsV ? "" : "d")}"));
    }

    /// <summary>
    /// Invariant culture keeps the trace the same across locales. Math.Round rounds halves to even,
    /// so 2.5 gives 2.
    /// </summary>
    internal static string Num(double v) => Math.Round(v).ToString(System.Globalization.CultureInfo.InvariantCulture);
}
