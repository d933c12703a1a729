namespace Garvora.Orders.Bill;

/// <summary>Captions of the paper bill and the reasons a print did not happen, in one language.</summary>
public sealed record PrecheckText(
    string Title, string OrderLabel, string TableLabel, string DateLabel,
    string Subtotal, string Discount, string ServiceFee, string DeliveryFee,
    string Tip, string Total, string PaperNotFiscal,
    string ReasonNoPrinter, string ReasonRegisterNoText, string ReasonNoBridge,
    string ReasonOffline, string PackagingFee, string? ReasonTargetMissing = null);
