using DravaTra.App.Session;
using DravaTra.Money;

namespace DravaTra.App.Screens;

/// <summary>
/// Движение наличности смены и его фискальная сторона: внесение/выплата в копейках
/// и словари исхода на трёх языках.
/// </summary>
internal static class ShiftMoveKkt
{
    /// <summary>По умолчанию по ККТ не проводить — галка идёт пустой.</summary>
    public const bool DefaultOn = false;

    /// <summary>Знак для внутрикассовой вставки: внесение <b>+</b>, выплата <b>−</b>.</summary>
    public static int Sign(CashMovementType type) => type is CashMovementType.Deposit ? 1 : -1;

    /// <summary>Сумма — в копейках, округлением в сторону от нуля: на ККТ не уходят дробные копейки.</summary>
    public static long Minor(double amount) => (long)Math.Round(amount * 100, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Текст фискальной операции внесения/выплаты: причина, а если её нет — категория.
    /// </summary>
    public static string Text(string? reason, string category) => PosFiscalOps.CashTextOf(string.IsNullOrWhiteSpace(reason) ? category : reason);

    /// <summary>
    /// «ККТ на связи»: только код <see cref="FiscalOpResult.Ok"/>. Любой иной код — не на связи.
    /// </summary>
    public static bool Connected(FiscalOpResult status) => status is FiscalOpResult.Ok;

    /// <summary>
    /// Линия под кассой, пока операция проводится по ККТ: без неё касса молчала, и кассир
    /// мог нажать «Внести» второй раз.
    /// </summary>
    public static FiscalOpLine Running(string lang) => new(FiscalOpTone.Warning, For(lang).Running);

    /// <summary>
    /// Движение смены и, если оно записалось и ККТ на связи, оно же на ККТ: одна галка «Также провести
    /// по ККТ», один словарь исхода. Движение смены никогда не отменяется из-за ККТ. <paramref name="kkt"/>
    /// запускается только при связи; сбой ККТ (кроме отмены) даёт предупреждение «ККТ не ответила».
    /// </summary>
    public static async Task<FiscalOpLine?> RunAsync(Func<Task<bool>> movement, bool linked,
        Func<Task<FiscalOpLine>> kkt, string lang, Action<bool>? recorded = null)
    {
        // The shift movement always runs first, and the fiscal side waits for its result, so the
        // register is never hit for a movement that was not saved.
        var ok = await movement();
        // The callback receives the save result before any fiscal work, so the caller can react
        // even when the register part is skipped or later fails.
        recorded?.Invoke(ok);
        // A failed save or an unticked link gives no status line at all, and kkt is never invoked.
        if (!ok || !linked) return null;
        FiscalOpLine fiscal;
        // Cancellation is not caught and propagates to the caller; any other exception becomes the
        // "did not answer" warning instead of a thrown error.
        try { fiscal = await kkt(); }
        catch (Exception e) when (e is not OperationCanceledException)
        { fiscal = new(FiscalOpTone.Warning, For(lang).Unknown); }
        return Status(fiscal, lang);
    }

    /// <summary>
    /// Фискальная сторона исхода. <c>null</c> — на ККТ не проведено: старший не подтвердил; движение смены
    /// записано. Ok — с префиксом ККТ. Иной исход — после «Движение смены записано.»; ошибка дополняется
    /// подсказкой, где повторить.
    /// </summary>
    public static FiscalOpLine? Status(FiscalOpLine? kkt, string lang)
    {
        var t = For(lang);
        // Null means not recorded on the register, and the warning still states that the shift
        // movement itself was saved.
        if (kkt is null) return new(FiscalOpTone.Warning, t.Recorded + " " + t.Cancelled);
        // Ok keeps its tone, and only the prefix is added, e.g. "Fiscal register: " + the register
        // text.
        if (kkt.Tone == FiscalOpTone.Ok) return kkt with { Text = t.Prefix + kkt.Text };
        // A warning is appended as is; an error also gets a closing period and the retry hint,
        // e.g. "Shift movement recorded. Paper out. Retry in …".
        return kkt with
        {
            Text = t.Recorded + " " + (kkt.Tone == FiscalOpTone.Error ? Sentence(kkt.Text) + " " + t.RetryHint : kkt.Text),
        };
    }

    // Завершает фразу точкой, если в конце нет знака конца предложения.
    private static string Sentence(string s)
    {
        var t = s.TrimEnd();
        // An empty or blank input stays empty rather than becoming a lone period; trailing spaces
        // are trimmed, and "Done!" or "Wait…" are left unchanged.
        return t.Length != 0 && !".!?…".Contains(t[^1]) ? t + "." : t;
    }

    /// <summary>
    /// All three dictionaries must fill every field, because the status lines read them without
    /// fallback.
    /// </summary>
    private static readonly Texts En = new(
        Label: "Also record on the fiscal register",
        Running: "Recording on the fiscal register…",
        Prefix: "Fiscal register: ",
        Recorded: "Shift movement recorded.",
        Cancelled: "Not recorded on the fiscal register: senior approval was not given.",
        RetryHint: "Retry in “Cash register & terminal” without recording the movement again.",
        Unknown: "The fiscal register did not answer — check the tape before retrying.");

    private static readonly Texts Ru = new(
        Label: "Также провести по ККТ",
        Running: "Провожу по ККТ…",
        Prefix: "ККТ: ",
        Recorded: "Движение смены записано.",
        Cancelled: "На ККТ не проведено: старший не подтвердил.",
        RetryHint: "Повторите в «Касса и терминал», движение смены второй раз не вносите.",
        Unknown: "ККТ не ответила — сверьте ленту, прежде чем повторять.");

    private static readonly Texts Ka = new(
        Label: "ასევე გატარება საკონტროლო-სალარო აპარატზე",
        Running: "საკონტროლო-სალარო აპარატზე გატარება…",
        Prefix: "სალარო აპარატი: ",
        Recorded: "ცვლის მოძრაობა ჩაიწერა.",
        Cancelled: "სალარო აპარატზე არ გატარდა: უფროსმა არ დაადასტურა.",
        RetryHint: "გაიმეორეთ „სალარო და ტერმინალში“, ცვლის მოძრაობა ხელახლა არ შეიტანოთ.",
        Unknown: "სალარო აპარატმა არ უპასუხა — გამეორებამდე შეამოწმეთ ლენტი.");

    /// <summary>
    /// Тексты галки и исходов фискальной стороны внесения/выплаты.
    /// </summary>
    public sealed record Texts(string Label, string Running, string Prefix, string Recorded, string Cancelled,
        string RetryHint, string Unknown);

    public static Texts For(string lang)
    {
        // A null lang falls back to English; the lowercase prefix match maps "ru-RU" to Russian
        // and "KA" to Georgian, and any other code to English.
        var l = (lang ?? "").ToLowerInvariant();
        if (l.StartsWith("ru", StringComparison.Ordinal)) return Ru;
        if (l.StartsWith("ka", StringComparison.Ordinal)) return Ka;
        return En;
    }
}
