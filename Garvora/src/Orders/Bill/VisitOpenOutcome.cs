namespace Garvora.Orders.Bill;

/// <summary>How opening an appointment's visit as a bill ended.</summary>
public enum VisitOpenOutcome
{
    Opened,
    NotBillable,
    AlreadyPaid,
    NeedsDeposit,
    NotFound,
    Failed,
}
