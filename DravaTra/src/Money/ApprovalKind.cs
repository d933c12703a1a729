namespace DravaTra.Money;

/// <summary>What a manager is asked to approve on the PIN pad or a supervisor phone.</summary>
public enum ApprovalKind
{
    Void,
    VoidSale,
    VoidApproval,
    Discount,
    DiscountOver,
    CheckDiscount,
    FreePrice,
    Refund,
    Reprint,
    ReceiptReprint,
    CashOut,
    Register,
    RegisterToService,
    ShiftSettlement,
    PaymentAdjust,
    PosUnlock,
    DesignMode,
    ForeignTable,
    OtherMeal,
    LackLimit,
    SupervisorOperation,
    Admin,
}
