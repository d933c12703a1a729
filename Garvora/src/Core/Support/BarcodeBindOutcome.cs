namespace Garvora.Core.Support;

/// <summary>Ответ сервера на привязку штрихкода к позиции меню (или на её отмену).</summary>
public abstract record BarcodeBindOutcome
{
    private BarcodeBindOutcome() { }

    /// <summary>Права на привязку нет, но её может подтвердить PIN сотрудника с правом.</summary>
    public virtual bool NeedsPin => false;

    /// <summary>Сервер применил изменение.</summary>
    public sealed record Done : BarcodeBindOutcome;

    /// <summary>Сбой без понятной причины (сеть, неизвестный ответ, нет точки).</summary>
    public sealed record Failed : BarcodeBindOutcome;

    /// <summary>Код уже привязан к другой позиции: её id и имя, если сервер его прислал.</summary>
    public sealed record Taken(string OwnerItemId, string? OwnerName) : BarcodeBindOutcome;

    /// <summary>У позиции есть варианты — код привязывается к варианту, а не к позиции.</summary>
    public sealed record Variants : BarcodeBindOutcome;

    /// <summary>Такой код привязать нельзя (весовой, код маркировки, неверная контрольная цифра).</summary>
    public sealed record NotBindable : BarcodeBindOutcome;

    /// <summary>Позиции больше нет в меню.</summary>
    public sealed record ItemNotFound : BarcodeBindOutcome;

    /// <summary>Нет права; <paramref name="Pin"/> — сервер примет PIN сотрудника с правом.</summary>
    public sealed record Forbidden(bool Pin) : BarcodeBindOutcome
    {
        public override bool NeedsPin => Pin;
    }
}
