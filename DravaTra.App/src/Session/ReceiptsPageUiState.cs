using DravaTra.Money;

namespace DravaTra.App.Session;

/// <summary>
/// Чистое состояние страницы чеков — без WPF и без IO. Страница только считывает это состояние.
/// </summary>
public sealed record ReceiptsPageUiState
{
    /// <summary>Идёт первая загрузка / переход по окну — список пуст по факту, а не потому что чеков нет.</summary>
    public bool Loading { get; init; }

    /// <summary>Чеки текущей страницы, по убыванию времени.</summary>
    public IReadOnlyList<ReceiptSummary> Items { get; init; }

    /// <summary>Активный фильтр (вид + период), он отдан источнику этой же нарезкой.</summary>
    public ReceiptFilter Filter { get; init; } = new();

    /// <summary>С какого чека нарезано окно — номер страницы по месту.</summary>
    public int WindowStart { get; init; }

    /// <summary>Всего попало под фильтр — «всего N», чтобы было видно, что чеки не кончились.</summary>
    public int Total { get; init; }

    /// <summary>
    /// Set on its own; nothing in this record derives it from WindowStart or Total, so whoever
    /// builds the state keeps the three consistent.
    /// </summary>
    public bool HasMore { get; init; }

    /// <summary>
    /// Counterpart of HasMore for the earlier direction, likewise not derived from WindowStart.
    /// </summary>
    public bool HasPrevious { get; init; }

    /// <summary>Виды оплаты, которые вообще встречались.</summary>
    public IReadOnlyList<string> PayModes { get; init; } = [];

    /// <summary>Открытый чек — разбивка с позициями. <c>null</c>, пока карточку не раскрыли.</summary>
    public Receipt? Selected { get; init; }

    /// <summary>Текст ошибки загрузки; <c>null</c>, когда загрузка прошла.</summary>
    public string? Error { get; init; }
}
