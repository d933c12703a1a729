using System.Globalization;

namespace Garvora.Core.Support;

/// <summary>Распределение задержек (мс) ограниченного объёма: перцентили, максимум и число медленных.</summary>
public sealed class PosLatencyStats(int capacity)
{
    private readonly List<double> _values = new(Math.Max(1, capacity));

    /// <summary>Набрано <c>capacity</c> значений; дальше значения не принимаются.</summary>
    public bool Full => _values.Count >= capacity;

    public void Add(double ms)
    {
        if (!Full) _values.Add(Math.Max(0, ms));
    }

    /// <summary>«n=… p50=… p90=… p99=… max=… over{slowMs}=…»; «n=0» без значений.</summary>
    public string Summary(double slowMs)
    {
        if (_values.Count == 0) return "n=0";
        var sorted = _values.Order().ToArray();
        string P(double q) => sorted[Math.Min(sorted.Length - 1, (int)Math.Ceiling(q * sorted.Length) - 1)].ToString("0", CultureInfo.InvariantCulture);
        var over = sorted.Count(v => v > slowMs);
        return $"n={sorted.Length} p50={P(0.5)} p90={P(0.9)} p99={P(0.99)} max={sorted[^1].ToString("0", CultureInfo.InvariantCulture)} over{slowMs.ToString(CultureInfo.InvariantCulture)}={over}";
    }
}
