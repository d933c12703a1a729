namespace DravaTra.Host;

/// <summary>
/// A keyboard command of the register. Several screens name the same key differently; those names share its value
/// (Charge and Payment are Submit, Receipts is ReceiptsHistory, Shift is CashShift, CashExact is PayCash, Card is
/// PayCard, StepUp/StepDown are QuantityUp/QuantityDown, FocusSearch is Search, MarkAsPaid and SaveVisit are Confirm).
/// </summary>
public enum PosHotkey
{
    Search,
    ReceiptsHistory,
    Park,
    CashShift,
    Submit,
    PayCash,
    PayCard,
    Quantity,
    QuantityUp,
    QuantityDown,
    Remove,
    Confirm,

    FocusSearch = Search,
    Receipts = ReceiptsHistory,
    Shift = CashShift,
    Charge = Submit,
    Payment = Submit,
    CashExact = PayCash,
    Card = PayCard,
    StepUp = QuantityUp,
    StepDown = QuantityDown,
    MarkAsPaid = Confirm,
    SaveVisit = Confirm,
}
