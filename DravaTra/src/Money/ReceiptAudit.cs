namespace DravaTra.Money;

/// <summary>Who stands behind a receipt: the operator on the till and, for a gated action, the approval.</summary>
public sealed class ReceiptAudit
{
    public ReceiptOperator? Operator { get; init; }
    public ReceiptApproval? Approval { get; init; }
}
