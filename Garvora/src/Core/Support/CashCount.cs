namespace Garvora.Core.Support;

/// <summary>
/// Пересчёт наличных по номиналам: сколько купюр и монет каждого номинала плюс остаток,
/// набранный одной суммой. Уходит вместе с суммой открытия или закрытия смены.
/// </summary>
public sealed record CashCount(IReadOnlyList<CashCountLine> Lines, double Rest = 0)
{
    /// <summary>Итог пересчёта: номиналы × количество плюс остаток, до копеек (счёт в decimal, без хвостов double).</summary>
    public double Total =>
        (double)Math.Round(Lines.Sum(l => (decimal)l.Value * l.Count) + (decimal)Rest, 2, MidpointRounding.AwayFromZero);
}

/// <summary>Одна строка пересчёта: номинал и число купюр или монет.</summary>
public sealed record CashCountLine(double Value, int Count);
