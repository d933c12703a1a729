using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace Garvora.Core.SupportDiag;

/// <summary>
/// Журнал диагностики процесса: последние события, датчики (gauges) и сводки операций.
/// Идёт в пакет диагностики для поддержки; пока журнал выключен, все вызовы ничего не делают.
/// </summary>
public static class DiagJournal
{
    private sealed class OpStat { public long Count; public double TotalMs; public double MaxMs; }

    private static readonly Lock Gate = new();
    private static readonly LinkedList<JsonObject> Entries = new();
    private static readonly ConcurrentDictionary<string, Func<double?>> Gauges = new(StringComparer.Ordinal);
    private static readonly Dictionary<string, OpStat> Ops = new(StringComparer.Ordinal);
    private static string? _file;
    private static int _capacity = 2000;
    private static Func<DateTimeOffset> _clock = () => DateTimeOffset.UtcNow;
    private static int _sleeps;

    /// <summary>Включён ли журнал.</summary>
    public static bool Enabled { get; private set; }

    /// <summary>
    /// Включает или выключает журнал. <paramref name="file"/> — куда дописывать события строками JSON
    /// (null — только память); <paramref name="capacity"/> — сколько последних событий держать.
    /// </summary>
    public static void Enable(string? file, bool enabled, int? capacity, Func<DateTimeOffset>? clock)
    {
        lock (Gate)
        {
            Enabled = enabled;
            _file = file;
            if (capacity is > 0) _capacity = capacity.Value;
            if (clock is not null) _clock = clock;
            while (Entries.Count > _capacity) Entries.RemoveFirst();
        }
    }

    /// <summary>Событие: источник, уровень (info/warn/error), текст и необязательные поля.</summary>
    public static void Log(string source, string level, string message, IReadOnlyDictionary<string, object?>? data = null)
    {
        if (!Enabled) return;
        var entry = new JsonObject
        {
            ["at"] = _clock().ToString("O"),
            ["source"] = source,
            ["level"] = level,
            ["message"] = message,
        };
        if (data is { Count: > 0 })
        {
            var fields = new JsonObject();
            foreach (var (k, v) in data) fields[k] = v is null ? null : JsonValue.Create(v.ToString());
            entry["data"] = fields;
        }
        lock (Gate)
        {
            Entries.AddLast(entry);
            if (Entries.Count > _capacity) Entries.RemoveFirst();
            if (_file is not null)
            {
                try { File.AppendAllText(_file, entry.ToJsonString() + Environment.NewLine); }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
        }
    }

    /// <summary>Регистрирует датчик: его значение читается в момент снимка; null — нет значения.</summary>
    public static void Gauge(string name, Func<double?> read) => Gauges[name] = read;

    /// <summary>Учитывает длительность одной операции: число, сумма и максимум по имени.</summary>
    public static void Op(string name, double ms)
    {
        if (!Enabled) return;
        lock (Gate)
        {
            if (!Ops.TryGetValue(name, out var s)) Ops[name] = s = new OpStat();
            s.Count++;
            s.TotalMs += ms;
            s.MaxMs = Math.Max(s.MaxMs, ms);
        }
    }

    /// <summary>Отмечает сон или пробуждение системы, чтобы разрыв в пульсе не читался как зависание.</summary>
    public static void NotifySleep()
    {
        Interlocked.Increment(ref _sleeps);
        Log("power", "info", "sleep/resume");
    }

    /// <summary>Сколько раз отмечался сон с начала работы.</summary>
    internal static int Sleeps => Volatile.Read(ref _sleeps);

    /// <summary>Снимок журнала для пакета диагностики: события, датчики, операции.</summary>
    public static JsonObject Snapshot()
    {
        var gauges = new JsonObject();
        foreach (var (name, read) in Gauges.OrderBy(g => g.Key, StringComparer.Ordinal))
        {
            try { gauges[name] = read() is { } v ? Math.Round(v, 3) : null; }
            catch (Exception e) { gauges[name] = "error: " + e.GetType().Name; }
        }
        lock (Gate)
        {
            var ops = new JsonObject();
            foreach (var (name, s) in Ops)
            {
                ops[name] = new JsonObject
                {
                    ["count"] = s.Count,
                    ["avgMs"] = Math.Round(s.TotalMs / s.Count, 2),
                    ["maxMs"] = Math.Round(s.MaxMs, 2),
                };
            }
            return new JsonObject
            {
                ["at"] = _clock().ToString("O"),
                ["sleeps"] = Sleeps,
                ["gauges"] = gauges,
                ["ops"] = ops,
                ["events"] = new JsonArray(Entries.Select(e => (JsonNode?)e.DeepClone()).ToArray()),
            };
        }
    }
}
