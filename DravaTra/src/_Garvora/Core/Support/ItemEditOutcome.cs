using DravaTra.Catalog;

namespace Garvora.Core.Support;

/// <summary>Ответ сервера на предпоказ или сохранение правки позиции меню.</summary>
public abstract record ItemEditOutcome
{
    private ItemEditOutcome() { }

    /// <summary>Права нет, но правку может разрешить PIN сотрудника с правом.</summary>
    public virtual bool NeedsPin => false;

    /// <summary>Предпоказ: форма с данными «как сейчас».</summary>
    public sealed record Form(ItemEditForm Data) : ItemEditOutcome;

    /// <summary>Сохранено: новое имя и цена и перечень изменений сервера для журнала рисков.</summary>
    public sealed record Saved(string Name, double Price, IReadOnlyList<string> Changes) : ItemEditOutcome;

    /// <summary>Правка не принята: <c>no-change</c>, <c>empty-name</c>, <c>bad-price</c> или иная причина сервера.</summary>
    public sealed record Refused(string Reason) : ItemEditOutcome;

    /// <summary>Позиции нет в меню.</summary>
    public sealed record NotFound : ItemEditOutcome;

    /// <summary>Нет права; <paramref name="Pin"/> — сервер примет PIN сотрудника с правом.</summary>
    public sealed record Forbidden(bool Pin) : ItemEditOutcome
    {
        public override bool NeedsPin => Pin;
    }

    /// <summary>Сбой без понятной причины.</summary>
    public sealed record Failed : ItemEditOutcome;
}
