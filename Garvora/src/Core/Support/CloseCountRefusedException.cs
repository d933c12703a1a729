using DravaTra.DaySummary;

namespace Garvora.Core.Support;

/// <summary>Сервер не закрыл смену по политике пересчёта точки: нужен пересчёт или причина расхождения.</summary>
public sealed class CloseCountRefusedException(CloseCountRefusal refusal)
    : Exception("закрытие смены отклонено политикой пересчёта: " + refusal.GetType().Name)
{
    /// <summary>Чего требует политика.</summary>
    public CloseCountRefusal Refusal { get; } = refusal;
}
