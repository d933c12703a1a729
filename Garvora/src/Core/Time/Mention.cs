namespace Garvora.Core.Time;

/// <summary>Упоминание в набранной подписи: «@имя» или «#имя» ссылается на существующий вариант.</summary>
public static class Mention
{
    /// <summary>Подпись без знака упоминания в начале: «@Большой» → «Большой»; без знака — как есть.</summary>
    public static string Suffix(string typed)
    {
        var s = typed.TrimStart();
        return s.Length > 1 && s[0] is '@' or '#' ? s[1..].TrimStart() : typed;
    }
}
