namespace DravaTra.DaySummary;

/// <summary>Отказ закрыть смену по политике пересчёта точки.</summary>
public abstract record CloseCountRefusal
{
    private CloseCountRefusal() { }

    /// <summary>
    /// Расхождение больше допуска: кассир пересчитывает заново. <paramref name="Discrepancy"/> — разница
    /// (подсчитано − ожидалось); null — слепое закрытие, сумма не раскрывается.
    /// </summary>
    public sealed record RecountRequired(double? Tolerance, double? Discrepancy) : CloseCountRefusal;

    /// <summary>Расхождение остаётся: нужна причина из списка точки.</summary>
    public sealed record ReasonRequired(IReadOnlyList<string> Reasons) : CloseCountRefusal;
}
