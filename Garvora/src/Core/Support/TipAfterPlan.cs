namespace Garvora.Core.Support;

/// <summary>Ответ на чаевые после оплаты: приняты (с проведённой суммой) или отклонены с причиной.</summary>
public abstract record TipAfterPlan
{
    private TipAfterPlan() { }

    /// <summary>Чаевые приняты; <paramref name="Amount"/> — проведённая сумма.</summary>
    public sealed record Ok(double Amount) : TipAfterPlan;

    /// <summary>
    /// Отклонено: <paramref name="Reason"/> — код сервера (<c>other_shift</c> — чек другой смены,
    /// прочие — чек не оплачен); null — без причины.
    /// </summary>
    public sealed record Rejected(string? Reason) : TipAfterPlan;
}
