/*
 * Turns an approval kind into the snake_case name that receipts and the approval API carry; every
 * enum member has its own arm, so the wire names do not depend on how the members are spelled.
 */
namespace DravaTra.Money;

/// <summary>The wire names of <see cref="ApprovalKind"/> as receipts and the approval API carry them.</summary>
public static class ApprovalKinds
{
    /// <summary>
    /// Only a value cast from a number outside the enum reaches the fallback arm, and ToString then
    /// yields the digits, so (ApprovalKind)99 gives "99". A new member added without an arm would
    /// go out lowercased with no underscores.
    /// </summary>
    public static string Wire(ApprovalKind kind) => kind switch
    {
        ApprovalKind.Void => "void",
        ApprovalKind.VoidSale => "void_sale",
        ApprovalKind.VoidApproval => "void_approval",
        ApprovalKind.Discount => "discount",
        ApprovalKind.DiscountOver => "discount_over",
        ApprovalKind.CheckDiscount => "check_discount",
        ApprovalKind.FreePrice => "free_price",
        ApprovalKind.Refund => "refund",
        ApprovalKind.Reprint => "reprint",
        ApprovalKind.ReceiptReprint => "receipt_reprint",
        ApprovalKind.CashOut => "cash_out",
        ApprovalKind.Register => "register",
        ApprovalKind.RegisterToService => "register_to_service",
        ApprovalKind.ShiftSettlement => "shift_settlement",
        ApprovalKind.PaymentAdjust => "payment_adjust",
        ApprovalKind.PosUnlock => "pos_unlock",
        ApprovalKind.DesignMode => "design_mode",
        ApprovalKind.ForeignTable => "foreign_table",
        ApprovalKind.OtherMeal => "other_meal",
        ApprovalKind.LackLimit => "lack_limit",
        ApprovalKind.SupervisorOperation => "supervisor_operation",
        ApprovalKind.Admin => "admin",
        _ => kind.ToString().ToLowerInvariant(),
    };
}
