namespace DravaTra.Taking;

/// <summary>What the ticket's main button does now: nothing, send new lines, pay, charge, notify the kitchen, hand to a courier, or a demo submit.</summary>
public enum SubmitKind
{
    Nothing,
    Send,
    Pay,
    Charge,
    KitchenNotice,
    Courier,
    DemoSubmit,
}
