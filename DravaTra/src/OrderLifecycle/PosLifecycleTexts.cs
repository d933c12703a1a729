/*
 * Holds the wording of the cancel, reopen and complete-without-payment flows as one immutable
 * record whose init properties default to English. ForLocale picks one of two shared instances:
 * the English defaults, or a Russian table that sets every property. The choice rests on the
 * locale's language key. Templates such as ReopenPaidNote carry a {amount} placeholder that Fill
 * replaces with an ordinal, case-sensitive match, so each translation must keep the placeholder
 * spelled exactly.
 */
using Garvora.UI.Localization;

namespace DravaTra.OrderLifecycle;

/// <summary>Wording of the order-lifecycle commands: cancel with a reason, reopen a closed order, complete without payment.</summary>
public sealed record PosLifecycleTexts
{
    public string CancelOrder { get; init; } = "Cancel order";
    public string CancelConfirm { get; init; } = "The order is cancelled for everyone, the kitchen included. Say why.";
    public string ReasonLabel { get; init; } = "Reason";
    public string ReasonRequired { get; init; } = "Enter the reason for cancelling";
    /// <summary>
    /// These four reasons become the cancel chips, in this order, through
    /// PosOrderLifecycle.CancelReasonChips. A new ready-made reason shows only once it is added
    /// there too.
    /// </summary>
    public string ReasonGuestLeft { get; init; } = "Guest left";
    public string ReasonMistake { get; init; } = "Entered by mistake";
    public string ReasonDuplicate { get; init; } = "Duplicate order";
    public string ReasonNoStock { get; init; } = "Out of stock";
    public string Cancelled { get; init; } = "Order cancelled";
    public string Reopen { get; init; } = "Reopen order";
    public string ReopenPick { get; init; } = "Pick a closed order to reopen.";
    public string ReopenNone { get; init; } = "No closed orders to reopen";
    public string ReopenPaidBlocked { get; init; } = "A paid order cannot be reopened here";

    /// <summary>{amount} is what the order has already been paid.</summary>
    public string ReopenPaidNote { get; init; } = "{amount} has already been paid for this order. It stays paid; only the rest will be due.";
    /// <summary>
    /// Fill("{amount} paid", "amount", "12.50") gives "12.50 paid"; a placeholder with different
    /// case or spacing is left as it stands.
    /// </summary>
    public string Reopened { get; init; } = "Order reopened";
    public string CompleteNoPayment { get; init; } = "Complete without payment";
    public string Completed { get; init; } = "Order completed";
    public string RiskHistory { get; init; } = "Risk history";
    public string NeedsNetwork { get; init; } = "This needs a connection";
    public string SaveError { get; init; } = "Could not save the order";
    public string Back { get; init; } = "Back";

    /// <summary>Replaces one <c>{key}</c> placeholder (ordinal).</summary>
    public static string Fill(string template, string key, string value) =>
        template.Replace("{" + key + "}", value, StringComparison.Ordinal);

    /// <summary>The table for a UI locale; English for anything but Russian.</summary>
    public static PosLifecycleTexts ForLocale(string? locale) => GarvoraLanguage.Key(locale) == "ru" ? Ru : En;

    /// <summary>
    /// English is just the property defaults, so a text added to the record needs no line here.
    /// </summary>
    private static readonly PosLifecycleTexts En = new();

    /// <summary>
    /// Every property is set here; a property left out would show its English default on a Russian
    /// register.
    /// </summary>
    private static readonly PosLifecycleTexts Ru = new()
    {
        CancelOrder = "Отменить заказ", CancelConfirm = "Заказ отменится для всех, и для кухни тоже. Укажите причину.",
        ReasonLabel = "Причина", ReasonRequired = "Укажите причину отмены", ReasonGuestLeft = "Гость ушёл",
        ReasonMistake = "Пробит по ошибке", ReasonDuplicate = "Дубль заказа", ReasonNoStock = "Нет в наличии",
        Cancelled = "Заказ отменён", Reopen = "Открыть заказ снова", ReopenPick = "Выберите закрытый заказ, чтобы открыть его снова.",
        ReopenNone = "Нет закрытых заказов", ReopenPaidBlocked = "Оплаченный заказ здесь открыть нельзя",
        ReopenPaidNote = "По заказу уже оплачено {amount}. Эта оплата остаётся, к оплате будет только остаток.",
        Reopened = "Заказ открыт снова", CompleteNoPayment = "Закрыть без оплаты", Completed = "Заказ закрыт",
        RiskHistory = "История рисков", NeedsNetwork = "Для этого нужна связь", SaveError = "Не удалось сохранить заказ",
        Back = "Назад",
    };
}
