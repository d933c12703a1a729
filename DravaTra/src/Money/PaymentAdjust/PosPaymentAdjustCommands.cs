/*
 * Gives the "paymentAdjust" command its label (the title after a 🔄 prefix) and its hint, and null
 * for any other command id.
 */
namespace DravaTra.Money.PaymentAdjust;

/// <summary>The "adjust payment" command's label and hint.</summary>
public static class PosPaymentAdjustCommands
{
    public const string Adjust = "paymentAdjust";

    public static string? Label(string id, PosPaymentAdjustTexts t) => id == Adjust ? "🔄 " + t.Title : null;

    public static string? Hint(string id, PosPaymentAdjustTexts t) => id == Adjust ? t.CommandHint : null;
}
