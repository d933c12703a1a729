using Garvora.UI.Buttons;

namespace Garvora.Core.Support;

/// <summary>Ошибка ядра с видом (например, «не найдено»), по которому вызывающий выбирает реакцию.</summary>
public sealed class GarvoraCoreException(CoreErrorKind kind, string message, Exception? inner = null)
    : Exception(message, inner)
{
    public CoreErrorKind Kind { get; } = kind;
}
