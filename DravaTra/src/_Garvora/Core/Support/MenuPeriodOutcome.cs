using DravaTra.Catalog;
using Garvora.Core.Models;

namespace Garvora.Core.Support;

/// <summary>Ответ сервера на предпоказ или смену периода меню (день/вечер).</summary>
public abstract record MenuPeriodOutcome
{
    private MenuPeriodOutcome() { }

    /// <summary>Права у билета нет, но смену периода может разрешить PIN сотрудника с правом.</summary>
    public virtual bool NeedsPin => false;

    /// <summary>Предпоказ: какой период задан вручную и на какие можно переключиться.</summary>
    public sealed record Form(MenuPeriodForm Data) : MenuPeriodOutcome;

    /// <summary>Сохранено: период, заданный теперь вручную; null — вернулись к расписанию.</summary>
    public sealed record Saved(MenuPeriodOverride? Active) : MenuPeriodOutcome;

    /// <summary>Нет права, и PIN не поможет.</summary>
    public sealed record Forbidden : MenuPeriodOutcome;

    /// <summary>Нужен PIN сотрудника с правом.</summary>
    public sealed record PinRequired : MenuPeriodOutcome
    {
        public override bool NeedsPin => true;
    }

    /// <summary>Билет PIN не принят (истёк или чужой).</summary>
    public sealed record PinRejected : MenuPeriodOutcome;

    /// <summary>У владельца PIN нет права — нужен PIN другого сотрудника.</summary>
    public sealed record PinNoRight : MenuPeriodOutcome
    {
        public override bool NeedsPin => true;
    }

    /// <summary>Форма устарела: выбранного периода уже нет в предложении.</summary>
    public sealed record Stale : MenuPeriodOutcome;

    /// <summary>Сбой без понятной причины.</summary>
    public sealed record Failed : MenuPeriodOutcome;
}
