using Garvora.Core.Support;

namespace DravaTra.Controller;

/// <summary>The controller's own texts from the UI string table (English when the table has none).</summary>
public sealed class PosControllerTexts(PosText text)
{
    public string FiscalPrinted => text["PosFiscalPrinted", "Fiscal receipt printed"];
    public string FiscalSkipped => text["PosFiscalSkipped", "Fiscal receipt not printed"];
    public string FiscalFailed => text["PosFiscalFailed", "Fiscal receipt failed"];

    /// <summary>The name of the service line a fiscal correction prints.</summary>
    public string FiscalServiceLine => text["PosFiscalServiceLine", "Fiscal receipt"];
}
