/*
 * Lists the kinds of core failure; Unknown comes first, so it is the enum's default value.
 */
namespace Garvora.UI.Buttons;

/// <summary>Вид ошибки ядра.</summary>
public enum CoreErrorKind
{
    Unknown,
    NotFound,
    Forbidden,
    Conflict,
    Invalid,
}
