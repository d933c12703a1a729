using DravaTra.Catalog;
using Garvora.Orders.KitchenPaper;

namespace Garvora.Core.Support;

/// <summary>
/// Данные кухонного стоп-листа на бумаге: момент печати (ISO 8601, UTC), остановленные позиции и язык.
/// </summary>
public sealed record StopListData(string At, IReadOnlyList<StopListItem> Items, string Lang)
{
    /// <summary>Название точки в шапке; null — без него.</summary>
    public string? LocationName { get; init; }
    /// <summary>Часовой пояс точки (IANA), в котором печатается время; null — пояс машины.</summary>
    public string? TimeZone { get; init; }
    /// <summary>Настройки кухонной бумаги документа; null — по умолчанию.</summary>
    public KitchenPaperSettings? Paper { get; init; }
}
