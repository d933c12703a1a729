namespace DravaTra.Service.PrintQueue;

/// <summary>What a paper print was, as the failed-prints list names it.</summary>
public enum PrintPaperKind
{
    Other,
    Precheck,
    ShiftSlip,
    ReceiptCopy,
    Writeoff,
}
