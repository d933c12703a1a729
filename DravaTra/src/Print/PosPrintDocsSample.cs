using DravaTra.Money;
using Garvora.Core.Support;

namespace DravaTra.Print;

/// <summary>What the document settings need to draw a sample of a document.</summary>
public abstract record PosPrintDocsSample
{
    private PosPrintDocsSample() { }

    /// <summary>The captions of money papers (shift report, cash movement slip, write-off blank) for their samples.</summary>
    public sealed record MoneyLabels(CashReportPrintLabels Report, MovementSlipLabels Movement, PosWriteoffBlankLabels Writeoff) : PosPrintDocsSample;
}
