using System.Globalization;

namespace Garvora.Core.Support;

/// <summary>
/// Хронометраж касания плитки: от касания до показа изменённого чека. Одновременно меряется одно
/// касание; чек, не показанный за <see cref="ExpireMs"/>, считается просроченным.
/// </summary>
public sealed class PosTapWatch
{
    /// <summary>Сколько ждать показа чека после касания.</summary>
    public const long ExpireMs = 1500;

    private long _tapMs, _linesMs = -1;
    private int _lines;
    private double _qty;
    private int? _delay;

    /// <summary>Сколько касаний замерено (включая идущее).</summary>
    public int Count { get; private set; }

    /// <summary>Идёт замер касания.</summary>
    public bool Busy { get; private set; }

    /// <summary>Начинает замер; false — уже идёт другой.</summary>
    public bool Tap(long nowMs, int lines, double qty, int? delayMs)
    {
        if (Busy) return false;
        Busy = true;
        Count++;
        (_tapMs, _lines, _qty, _delay, _linesMs) = (nowMs, lines, qty, delayMs, -1);
        return true;
    }

    /// <summary>Чек изменился; true — это изменение от замеряемого касания (число строк или количество другое).</summary>
    public bool Lines(long nowMs, int lines, double qty)
    {
        if (!Busy || _linesMs >= 0 || (lines == _lines && qty == _qty)) return false;
        _linesMs = nowMs;
        return true;
    }

    /// <summary>Кадр с изменённым чеком показан: строка итога, замер закончен.</summary>
    public string? Presented(long nowMs)
    {
        if (!Busy || _linesMs < 0) return null;
        Busy = false;
        return Note("presented", $"modelMs={_linesMs - _tapMs} presentMs={nowMs - _tapMs}");
    }

    /// <summary>Срок вышел, а чек не показан: строка о просрочке, замер закончен.</summary>
    public string? Expire(long nowMs)
    {
        if (!Busy || nowMs - _tapMs < ExpireMs) return null;
        Busy = false;
        return Note("expired", $"afterMs={nowMs - _tapMs} model={(_linesMs >= 0 ? "changed" : "unchanged")}");
    }

    private string Note(string what, string detail) =>
        $"tap#{Count} {what} {detail}" + (_delay is { } d ? " pressMs=" + d.ToString(CultureInfo.InvariantCulture) : "");
}
