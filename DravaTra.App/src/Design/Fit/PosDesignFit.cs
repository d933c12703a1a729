/*
 * Immutable records describe a fitted layout (mode, sizes, panel placement, derived list width),
 * fit warnings with string codes, and measured UI target rectangles and problems.
 */
using System;

using DravaTra.App.Design;

namespace DravaTra.App.Design.Fit;

public sealed record PosDesignFitLayout(
    PosDesignLayoutMode Mode,
    double Width,
    double Height,
    PosDesignViewKind DefaultView,
    bool IconBar,
    bool BarTitle,
    PosDesignPanelPlacement ScreenPanel,
    PosDesignPanelPlacement ListPanel,
    double SidePanelWidth,
    double MinTargetDip,
    double BarHeight,
    double RowHeight,
    double? MmPerDip)
{
    public string Code => PosDesignFit.ModeCode(Mode);
    /// <summary>
    /// With a side list panel, the list gets the width left after the side panel and a 24-unit gap,
    /// floored at 320: width 1024 with side 360 gives 640, width 600 gives 320.
    /// </summary>
    public double ListWidth => ListPanel == PosDesignPanelPlacement.Side
        ? Math.Max(320, Width - SidePanelWidth - 24)
        : Width;
}

public sealed record PosDesignWarning(
    PosDesignWarningKind Kind,
    string? Id,
    string Zone,
    double? Mm = null,
    bool Money = false)
{
    /// <summary>
    /// Any kind other than Overflow or Small maps to "size-unknown".
    /// </summary>
    public string KindCode => Kind switch
    {
        PosDesignWarningKind.Overflow => "overflow",
        PosDesignWarningKind.Small => "small",
        _ => "size-unknown",
    };
    /// <summary>
    /// Without an Id the tail is just the kind code; otherwise the Id is kebab-cased and appended
    /// after a hyphen.
    /// </summary>
    public string Tail => Id is null ? KindCode : $"{KindCode}-{PosDesignFit.Kebab(Id)}";
}

public readonly record struct PosDesignUiTarget(
    string? AutomationId, double X, double Y, double W, double H, bool InScroll = false);

public sealed record PosDesignUiProblem(string AutomationId, string Problem, double W, double H);
