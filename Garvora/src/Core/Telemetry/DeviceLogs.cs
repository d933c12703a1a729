using System.Text;
using System.Text.Json.Nodes;
using Garvora.Core.Support;

namespace Garvora.Core.Telemetry;

/// <summary>
/// Журнал устройства для поддержки: пока в настройках точки включён сбор на N минут, новые строки
/// журнала приложения раз в минуту уходят на <c>{ApiBase}/telemetry/device-logs</c>. Окно сбора и
/// место, докуда журнал уже отправлен, хранятся в папке телеметрии, так что сбор переживает перезапуск.
/// </summary>
public sealed class DeviceLogs : IDisposable
{
    /// <summary>Путь приёма журналов устройства.</summary>
    public const string LogsPath = "/telemetry/device-logs";

    /// <summary>Как часто отправляется прирост журнала.</summary>
    public static readonly TimeSpan ShipEvery = TimeSpan.FromMinutes(1);

    /// <summary>Наибольший кусок журнала за одну отправку.</summary>
    public const int MaxChunkBytes = 256 * 1024;

    private readonly ErrorTelemetry _telemetry;
    private readonly string _logPath;
    private readonly string _statePath;
    private readonly Func<DateTimeOffset> _clock;
    private readonly ICoreLog? _log;
    private readonly Lock _gate = new();
    private readonly SemaphoreSlim _shipping = new(1, 1);
    private DateTimeOffset? _until;
    private long _offset = -1;
    private Timer? _timer;

    public DeviceLogs(ErrorTelemetry telemetry, string logPath, string directory, Func<DateTimeOffset>? clock, ICoreLog? log)
    {
        _telemetry = telemetry;
        _logPath = logPath;
        _statePath = Path.Combine(directory, "_device-logs.json");
        _clock = clock ?? (() => DateTimeOffset.UtcNow);
        _log = log;
    }

    /// <summary>Идёт ли сейчас сбор и до какого времени.</summary>
    public DateTimeOffset? CollectingUntil { get { lock (_gate) return _until; } }

    /// <summary>
    /// Срок сбора из настроек точки: больше нуля — открыть окно на столько минут (уже открытое окно с тем
    /// же сроком не продлевается); ноль или null — прекратить сбор.
    /// </summary>
    public void Configure(int? minutes)
    {
        lock (_gate)
        {
            if (minutes is not > 0)
            {
                if (_until is null) return;
                _until = null;
                Save();
                Stop();
                _log?.Info("device-logs", "сбор журнала устройства выключен");
                return;
            }
            if (_until is { } open && open > _clock()) return;
            _until = _clock().AddMinutes(minutes.Value);
            // Collection starts from the current end of the log: earlier lines were not asked for.
            _offset = LogLength();
            Save();
            Start();
            _log?.Info("device-logs", $"сбор журнала устройства до {_until:O}");
        }
    }

    /// <summary>После запуска: продолжить сбор, если сохранённое окно ещё открыто.</summary>
    public void Resume()
    {
        lock (_gate)
        {
            try
            {
                if (File.Exists(_statePath) && JsonNode.Parse(File.ReadAllText(_statePath)) is JsonObject o
                    && o["until"]?.GetValue<string>() is { } until && DateTimeOffset.TryParse(until, out var u))
                {
                    _until = u;
                    _offset = o["offset"]?.GetValue<long>() ?? 0;
                }
            }
            catch (Exception e) when (e is IOException or System.Text.Json.JsonException or InvalidOperationException or FormatException)
            {
                _log?.Warn("device-logs", "состояние сбора не прочитано", e);
            }
            if (_until is { } end && end > _clock()) Start();
            else if (_until is not null) { _until = null; Save(); }
        }
    }

    /// <summary>Отправляет прирост журнала; по истечении окна — последний кусок и конец сбора.</summary>
    public async Task ShipAsync(CancellationToken ct)
    {
        if (!await _shipping.WaitAsync(0, ct).ConfigureAwait(false)) return;
        try
        {
            long offset;
            bool last;
            lock (_gate)
            {
                if (_until is not { } until) return;
                offset = _offset;
                last = until <= _clock();
            }
            var (text, end) = ReadFrom(offset);
            if (text.Length > 0)
            {
                var o = _telemetry.Options;
                var body = new JsonObject
                {
                    ["product"] = o.Product, ["release"] = o.Release, ["device"] = o.DeviceId,
                    ["at"] = _clock().ToString("O"), ["from"] = offset, ["text"] = text,
                };
                var status = await _telemetry.PostAsync(LogsPath, body.ToJsonString(), ct).ConfigureAwait(false);
                if (status is not (>= 200 and < 300)) return; // kept for the next tick
            }
            lock (_gate)
            {
                _offset = end;
                if (last && end >= LogLength()) { _until = null; Stop(); }
                Save();
            }
        }
        finally { _shipping.Release(); }
    }

    private (string Text, long End) ReadFrom(long offset)
    {
        try
        {
            using var fs = new FileStream(_logPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            // A log shorter than the saved offset was rotated: start again from its beginning.
            if (offset < 0 || offset > fs.Length) offset = 0;
            fs.Seek(offset, SeekOrigin.Begin);
            var buffer = new byte[(int)Math.Min(MaxChunkBytes, fs.Length - offset)];
            var read = fs.ReadAtLeast(buffer, buffer.Length, throwOnEndOfStream: false);
            // Only whole lines go out; the tail of an unfinished line waits for the next tick.
            var cut = read == MaxChunkBytes ? Array.LastIndexOf(buffer, (byte)'\n', read - 1) + 1 : read;
            if (cut <= 0) cut = read;
            return (Encoding.UTF8.GetString(buffer, 0, cut), offset + cut);
        }
        catch (FileNotFoundException) { return ("", 0); }
        catch (IOException) { return ("", offset); }
    }

    private long LogLength()
    {
        try { return new FileInfo(_logPath).Exists ? new FileInfo(_logPath).Length : 0; }
        catch (IOException) { return 0; }
    }

    private void Save()
    {
        try
        {
            if (_until is null) { File.Delete(_statePath); return; }
            Directory.CreateDirectory(Path.GetDirectoryName(_statePath)!);
            File.WriteAllText(_statePath, new JsonObject { ["until"] = _until.Value.ToString("O"), ["offset"] = _offset }.ToJsonString());
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            _log?.Warn("device-logs", "состояние сбора не сохранено", e);
        }
    }

    private void Start() => _timer ??= new Timer(_ => _ = ShipAsync(CancellationToken.None), null, ShipEvery, ShipEvery);

    private void Stop()
    {
        _timer?.Dispose();
        _timer = null;
    }

    /// <inheritdoc/>
    public void Dispose() { lock (_gate) Stop(); }
}
