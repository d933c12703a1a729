using Garvora.Orders.Hall;

namespace Garvora.Core.Support;

/// <summary>
/// Правила привязки незнакомого штрихкода к позиции меню: какой код можно привязать, из каких
/// позиций выбирать и как запись попадает в журнал рисков.
/// </summary>
public static class PosBarcodeBind
{
    /// <summary>Самый длинный код, который ещё похож на товарный, а не на мусор со сканера.</summary>
    public const int MaxCodeLength = 48;

    /// <summary>
    /// Можно ли привязать код: после обрезки пробелов по краям — от 4 до <see cref="MaxCodeLength"/>
    /// видимых символов без пробелов и управляющих знаков внутри (GS — разделитель кода с серийным
    /// номером); цифровой код длины GTIN (8, 12, 13, 14) — с верной
    /// контрольной цифрой. В странах с маркировкой (<paramref name="ruMarking"/>) код маркировки
    /// экземпляра (GTIN с серийным номером) не привязывается: он свой у каждой пачки.
    /// </summary>
    public static bool IsBindable(string? code, bool ruMarking)
    {
        var c = code?.Trim();
        if (c is null || c.Length < 4 || c.Length > MaxCodeLength) return false;
        if (c.Any(ch => ch <= ' ' || ch == '\u007f' || char.IsWhiteSpace(ch))) return false;
        if (c.All(char.IsAsciiDigit) && c.Length is 8 or 12 or 13 or 14) return Gs1CheckOk(c);
        return !(ruMarking && IsMarkingCode(c));
    }

    /// <summary>
    /// Позиции меню для выбора: активные, каждая один раз, в порядке меню; непустой запрос — часть
    /// названия (без учёта регистра) или начало кассового кода. Не больше <paramref name="limit"/>.
    /// </summary>
    public static IReadOnlyList<CdnMenuItem> Candidates(IEnumerable<CdnCategory> categories, string? query, int limit)
    {
        var q = query?.Trim() ?? "";
        var seen = new HashSet<string>(StringComparer.Ordinal);
        return categories.SelectMany(c => c.Items)
            .Where(i => !string.IsNullOrEmpty(i.Id) && (i.Status is null or "active") && seen.Add(i.Id))
            .Where(i => q.Length == 0
                        || i.Name.Contains(q, StringComparison.CurrentCultureIgnoreCase)
                        || (i.PosCode?.StartsWith(q, StringComparison.OrdinalIgnoreCase) ?? false))
            .Take(Math.Max(0, limit))
            .ToList();
    }

    /// <summary>Текст записи журнала рисков: что сделано с каким кодом и позицией, и чей PIN, если был.</summary>
    public static string RiskDetail(bool bind, string code, string itemName, string? byName)
    {
        var what = (bind ? "привязка штрихкода " : "отвязка штрихкода ") + code.Trim() + " → " + itemName;
        return string.IsNullOrWhiteSpace(byName) ? what : what + " · PIN: " + byName;
    }

    /// <summary>Контрольная цифра GS1 (EAN-8, UPC-A, EAN-13, GTIN-14): веса 3 и 1 справа налево.</summary>
    private static bool Gs1CheckOk(string digits)
    {
        int sum = 0, w = 3;
        for (var i = digits.Length - 2; i >= 0; i--, w = 4 - w) sum += (digits[i] - '0') * w;
        return (10 - sum % 10) % 10 == digits[^1] - '0';
    }

    /// <summary>Код маркировки экземпляра: GTIN (01) и серийный номер (21) либо 29-значный код пачки сигарет.</summary>
    private static bool IsMarkingCode(string c) =>
        (c.Length > 18 && c.StartsWith("01", StringComparison.Ordinal) && c[2..16].All(char.IsAsciiDigit)
            && c.AsSpan(16, 2).SequenceEqual("21"))
        || (c.Length == 29 && c[..14].All(char.IsAsciiDigit));
}
