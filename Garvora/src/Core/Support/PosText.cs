namespace Garvora.Core.Support;

/// <summary>Источник текстов кассы: строка по ключу из таблицы языка, а нет её — английский запасной текст.</summary>
public sealed class PosText(Func<string, string?> lookup)
{
    /// <summary>Только английские запасные тексты.</summary>
    public static PosText En { get; } = new(static _ => null);

    /// <summary>Текст по <paramref name="key"/>; пустой или отсутствующий в таблице — <paramref name="english"/>.</summary>
    public string this[string key, string english]
    {
        get
        {
            try { return lookup(key) is { Length: > 0 } s ? s : english; }
            catch (KeyNotFoundException) { return english; }
        }
    }
}
