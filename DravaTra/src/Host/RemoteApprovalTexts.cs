/*
 * Holds the PIN pad's remote approval wording in English and Russian, picked by ForLocale from the
 * locale's language key. FinalText and FinalDetail turn the flow's Final phase into its two lines.
 * The status picks the main sentence, and any status other than declined, expired or cancelled,
 * such as "error", falls back to ErrorGeneric. The detail joins who decided with the reason. The
 * {name} placeholders are filled by ordinal text replacement.
 */
using Garvora.UI.Localization;

namespace DravaTra.Host;

/// <summary>Wording of the remote approval zone on the PIN pad.</summary>
public sealed record RemoteApprovalTexts
{
    public string AskAdmin { get; init; } = "Ask a manager in the app";
    public string AskAdminHint { get; init; } = "No manager at the till? Send the request to the manager's phone.";
    public string NoteLabel { get; init; } = "Note for the manager";
    public string Send { get; init; } = "Sending";
    public string WaitingTitle { get; init; } = "Waiting for the manager";
    public string WaitingHint { get; init; } = "A manager can still approve here with a PIN.";
    /// <summary>{time} is the time left.</summary>
    public string ExpiresIn { get; init; } = "Expires in {time}";
    /// <summary>
    /// Shown while the Waiting phase carries Unsaved, which was taken from the order context when
    /// the request was sent.
    /// </summary>
    public string UnsavedNote { get; init; } = "The ticket has unsaved lines: the manager sees the last saved bill.";
    public string CancelRequest { get; init; } = "Withdraw the request";
    /// <summary>{name} is who approved.</summary>
    public string ApprovedApplying { get; init; } = "Approved by {name}, applying…";
    public string ErrorGeneric { get; init; } = "Something went wrong. Try again.";
    public string Retry { get; init; } = "Try again";
    public string Close { get; init; } = "Close";
    public string AskAgain { get; init; } = "Ask again";
    /// <summary>
    /// The fallback Person returns when the decider's name is null or blank.
    /// </summary>
    public string Someone { get; init; } = "a manager";
    public string Declined { get; init; } = "The request was declined";
    public string Expired { get; init; } = "No answer in time: the request expired";
    public string Cancelled { get; init; } = "The request was withdrawn";
    /// <summary>{name} is who decided.</summary>
    public string DecidedBy { get; init; } = "Decided by {name}";

    /// <summary>Who decided, or a neutral "a manager".</summary>
    public string Person(string? name) => string.IsNullOrWhiteSpace(name) ? Someone : name.Trim();

    /// <summary>The final state's main line.</summary>
    public string FinalText(RemoteApprovalFlow.Phase.Final f) => f.Status switch
    {
        "declined" => Declined,
        "expired" => Expired,
        "cancelled" => Cancelled,
        _ => ErrorGeneric,
    };

    /// <summary>The final state's second line: who declined and why; null when there is nothing to add.</summary>
    public string? FinalDetail(RemoteApprovalFlow.Phase.Final f)
    {
        // Only the length is tested here, so a whitespace-only decider still produces a "Decided
        // by" line.
        var who = f.DecidedBy is { Length: > 0 } ? DecidedBy.Replace("{name}", f.DecidedBy, StringComparison.Ordinal) : null;
        // An "error" Final carries the exception message as its Reason, so that message is kept
        // off the screen.
        var why = f.Status != "error" && !string.IsNullOrWhiteSpace(f.Reason) ? f.Reason.Trim() : null;
        // A decider "M" with reason "over limit" gives "Decided by M: over limit". Either part
        // alone is returned as it is, and neither gives null.
        return who is null ? why : why is null ? who : who + ": " + why;
    }

    /// <summary>
    /// Every language key other than "ru" gets the English set.
    /// </summary>
    public static RemoteApprovalTexts ForLocale(string? locale) => GarvoraLanguage.Key(locale) == "ru" ? Ru : En;

    /// <summary>
    /// The English set is just the property defaults.
    /// </summary>
    private static readonly RemoteApprovalTexts En = new();

    /// <summary>
    /// Overrides every text property, so no English default shows through in Russian.
    /// </summary>
    private static readonly RemoteApprovalTexts Ru = new()
    {
        AskAdmin = "Спросить менеджера в приложении", AskAdminHint = "Менеджера нет на кассе? Отправьте запрос ему на телефон.",
        NoteLabel = "Комментарий для менеджера", Send = "Отправляем", WaitingTitle = "Ждём ответа менеджера",
        WaitingHint = "Менеджер по-прежнему может подтвердить здесь PIN-кодом.", ExpiresIn = "Истекает через {time}",
        UnsavedNote = "В чеке есть несохранённые позиции: менеджер видит последний сохранённый счёт.", CancelRequest = "Отозвать запрос",
        ApprovedApplying = "Подтвердил(а) {name}, применяем…", ErrorGeneric = "Что-то пошло не так. Попробуйте ещё раз.",
        Retry = "Повторить", Close = "Закрыть", AskAgain = "Спросить снова", Someone = "менеджер", Declined = "Запрос отклонён",
        Expired = "Ответа не было: запрос истёк", Cancelled = "Запрос отозван", DecidedBy = "Решение: {name}",
    };
}
