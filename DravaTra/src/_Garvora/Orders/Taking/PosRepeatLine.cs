using DravaTra.Controller;
using DravaTra.Taking;

namespace Garvora.Orders.Taking;

/// <summary>What the cashier is told when the repeat command cannot add a line.</summary>
public static class PosRepeatLine
{
    /// <summary>The text for <paramref name="block"/>, in the wording of <paramref name="t"/>.</summary>
    public static string BlockText(PosTemplateCommandTexts t, RepeatLineBlock block) => block switch
    {
        RepeatLineBlock.NoLine => t.RepeatNoLine,
        RepeatLineBlock.Busy => t.RepeatBusy,
        RepeatLineBlock.Weight => t.RepeatWeight,
        RepeatLineBlock.Mark => t.RepeatMark,
        _ => t.Unavailable,
    };
}
