/*
 * Builds error reports with tags, breadcrumbs and exception detail, drops repeats by fingerprint,
 * and posts them to the current brand's API. With a pending directory set, Queue writes each
 * report as a file named by time and id, trims the folder to MaxPending, then starts
 * SendPendingAsync. That method posts files in name order and deletes the ones the server accepted
 * or refused for good. Without a directory a report is posted once and not kept. PostAsync and
 * Options are also used by the device log shipper for its own bodies.
 */
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;
using Garvora.Core.Support;

namespace Garvora.Core.Telemetry;

/// <summary>
/// Отчёты об ошибках: каждый отчёт сперва пишется файлом в очередь, затем уходит POST-ом на
/// <c>{ApiBase}/telemetry/errors</c>; принятый сервером файл удаляется, остальные досылаются позже
/// (<see cref="SendPendingAsync"/>). Повтор той же ошибки в течение 5 минут не пишется.
/// </summary>
public sealed class ErrorTelemetry
{
    /// <summary>Путь приёма отчётов об ошибках.</summary>
    public const string ErrorsPath = "/telemetry/errors";

    /// <summary>Окно, в котором одинаковые ошибки пишутся один раз.</summary>
    public static readonly TimeSpan DedupeWindow = TimeSpan.FromMinutes(5);

    private const int MaxBreadcrumbs = 30;
    private readonly ErrorTelemetryOptions _options;
    /// <summary>
    /// Injected transport that returns an HTTP status, or 0 when no answer came; HttpSender
    /// supplies the usual one.
    /// </summary>
    private readonly Func<Uri, string, CancellationToken, Task<int>> _send;
    private readonly Func<IReadOnlyDictionary<string, string>>? _context;
    private readonly Func<DateTimeOffset> _clock;
    private readonly ICoreLog? _log;
    /// <summary>
    /// Trail ordered oldest first, holding at most MaxBreadcrumbs entries; guarded by _gate
    /// together with _recent.
    /// </summary>
    private readonly LinkedList<JsonObject> _breadcrumbs = new();
    /// <summary>
    /// Maps each fingerprint to the time it was last reported; entries older than DedupeWindow are
    /// purged whenever a report is built.
    /// </summary>
    private readonly Dictionary<string, DateTimeOffset> _recent = new(StringComparer.Ordinal);
    private readonly Lock _gate = new();
    /// <summary>
    /// Lets only one SendPendingAsync pass run; a second caller returns at once instead of waiting.
    /// </summary>
    private readonly SemaphoreSlim _sending = new(1, 1);

    /// <param name="send">Отправка тела JSON на адрес; возвращает HTTP-статус или 0, если ответа нет.</param>
    /// <param name="context">Теги, добавляемые к каждому отчёту.</param>
    public ErrorTelemetry(ErrorTelemetryOptions options, Func<Uri, string, CancellationToken, Task<int>> send,
        Func<IReadOnlyDictionary<string, string>>? context, Func<DateTimeOffset>? clock, ICoreLog? log)
    {
        _options = options;
        _send = send;
        _context = context;
        _clock = clock ?? (() => DateTimeOffset.UtcNow);
        _log = log;
        // Queue also creates the folder again before each write.
        if (options.PendingDirectory is { } dir) Directory.CreateDirectory(dir);
    }

    /// <summary>Отправка через <paramref name="http"/>: POST JSON, ответ — HTTP-статус, 0 — сеть недоступна.</summary>
    public static Func<Uri, string, CancellationToken, Task<int>> HttpSender(HttpClient http) => async (url, json, ct) =>
    {
        // Network failures, and timeouts not caused by ct, become 0; a cancellation requested
        // through ct still propagates.
        try
        {
            using var content = new StringContent(json, Encoding.UTF8);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            using var res = await http.PostAsync(url, content, ct).ConfigureAwait(false);
            // Any received status is returned, including error statuses; the callers decide what
            // counts as done.
            return (int)res.StatusCode;
        }
        catch (HttpRequestException) { return 0; }
        catch (TaskCanceledException) when (!ct.IsCancellationRequested) { return 0; }
    };

    /// <summary>Ловит необработанные исключения домена и ненаблюдённые задачи.</summary>
    public void InstallGlobalHandlers()
    {
        AppDomain.CurrentDomain.UnhandledException += (_, e) =>
        {
            // Thrown objects that are not Exceptions are ignored; exceptions are reported as
            // unhandled, with level fatal.
            if (e.ExceptionObject is Exception ex) Capture(ex, "appdomain", false, "fatal");
        };
        TaskScheduler.UnobservedTaskException += (_, e) =>
        {
            Capture(e.Exception, "task.unobserved", true, "error");
            // Marking the exception observed after capturing it stops the runtime from treating it
            // as unobserved any further.
            e.SetObserved();
        };
    }

    /// <summary>След действий пользователя, уходящий с каждым отчётом (последние 30).</summary>
    public void AddBreadcrumb(string category, string message)
    {
        lock (_gate)
        {
            _breadcrumbs.AddLast(new JsonObject { ["at"] = _clock().ToString("O"), ["category"] = category, ["message"] = message });
            // Removing the first node keeps only the newest 30; the 31st crumb evicts the oldest.
            if (_breadcrumbs.Count > MaxBreadcrumbs) _breadcrumbs.RemoveFirst();
        }
    }

    /// <summary>Отчёт об исключении.</summary>
    public void Capture(Exception error, string source, bool handled, string level = "error",
        IReadOnlyDictionary<string, string>? tags = null)
    {
        // Only the first stack line goes into the fingerprint, so the same type from the same
        // source and throw site is deduplicated even when messages differ. No stack gives an empty
        // frame.
        var top = error.StackTrace?.Split('\n', 2)[0].Trim() ?? "";
        var report = Report(level, source, tags, $"{error.GetType().FullName}|{source}|{top}");
        // Null means a duplicate inside DedupeWindow, so nothing is queued.
        if (report is null) return;
        report["handled"] = handled;
        report["exception"] = Describe(error);
        Queue(report);
    }

    /// <summary>Отчёт-сообщение без исключения.</summary>
    public void CaptureMessage(string message, string level, IReadOnlyDictionary<string, string>? tags, string source)
    {
        // Message reports are fingerprinted by their exact text, so the same message from the same
        // source is sent at most once per window.
        var report = Report(level, source, tags, $"msg|{source}|{message}");
        if (report is null) return;
        report["message"] = message;
        Queue(report);
    }

    /// <summary>Досылает очередь, старые отчёты первыми; одновременно идёт одна досылка.</summary>
    public async Task SendPendingAsync(CancellationToken ct)
    {
        // Without a pending directory there is nothing to resend; WaitAsync(0) skips the pass
        // while another one runs.
        if (_options.PendingDirectory is not { } dir || !await _sending.WaitAsync(0, ct).ConfigureAwait(false)) return;
        try
        {
            // Names start with a timestamp, so ordinal order sends older reports first.
            foreach (var file in Pending(dir))
            {
                string json;
                // A file that cannot be read, for example one deleted meanwhile, is skipped rather
                // than ending the pass.
                try { json = await File.ReadAllTextAsync(file, ct).ConfigureAwait(false); }
                catch (IOException) { continue; }
                var status = await PostAsync(ErrorsPath, json, ct).ConfigureAwait(false);
                // No brand or no answer: stop and keep the rest for the next attempt.
                if (status is null or 0) return;
                // Example: 201 or 400 deletes the file and moves on; 503, 408 or 429 ends the pass
                // and keeps the file; 302 keeps the file but continues with the next one.
                if (Done(status.Value)) TryDelete(file);
                else if (status is >= 500 or 408 or 429) return;
            }
        }
        finally { _sending.Release(); }
    }

    /// <summary>POST тела на путь API текущего бренда; null — бренда нет.</summary>
    internal async Task<int?> PostAsync(string path, string json, CancellationToken ct)
    {
        string? apiBase;
        // A brand lookup that throws either of these exception types is treated like having no
        // brand.
        try { apiBase = _options.Brand()?.ApiBase; }
        catch (Exception e) when (e is InvalidOperationException or NullReferenceException) { apiBase = null; }
        if (string.IsNullOrEmpty(apiBase)) return null;
        // Trimming keeps a base that ends in '/' from doubling the slash before the path.
        return await _send(new Uri(apiBase.TrimEnd('/') + path), json, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Exposed so other senders can stamp product, release and device into their own bodies.
    /// </summary>
    internal ErrorTelemetryOptions Options => _options;

    /// <summary>Принят сервером или отвергнут навсегда (4xx, кроме 408 и 429): файл больше не нужен.</summary>
    private static bool Done(int status) => status is >= 200 and < 300 || status is >= 400 and < 500 and not 408 and not 429;

    private JsonObject? Report(string level, string source, IReadOnlyDictionary<string, string>? tags, string fingerprint)
    {
        var now = _clock();
        JsonArray crumbs;
        lock (_gate)
        {
            // The check and the record happen under one lock, so two threads with the same
            // fingerprint cannot both pass.
            if (_recent.TryGetValue(fingerprint, out var seen) && now - seen < DedupeWindow) return null;
            _recent[fingerprint] = now;
            // Purging expired fingerprints here bounds the dictionary to fingerprints seen within
            // the last window.
            foreach (var old in _recent.Where(r => now - r.Value >= DedupeWindow).Select(r => r.Key).ToList()) _recent.Remove(old);
            // Crumbs are deep-cloned because a JsonNode can belong to only one parent and the live
            // trail keeps changing.
            crumbs = new JsonArray(_breadcrumbs.Select(b => (JsonNode?)b.DeepClone()).ToArray());
        }
        var allTags = new JsonObject();
        // Context tags go in first, so a per-call tag with the same key overrides them.
        foreach (var (k, v) in _context?.Invoke() ?? new Dictionary<string, string>()) allTags[k] = v;
        foreach (var (k, v) in tags ?? new Dictionary<string, string>()) allTags[k] = v;
        return new JsonObject
        {
            ["id"] = Guid.NewGuid().ToString("N"),
            ["at"] = now.ToString("O"),
            ["product"] = _options.Product,
            ["release"] = _options.Release,
            ["environment"] = _options.Environment,
            ["device"] = _options.DeviceId,
            ["os"] = System.Runtime.InteropServices.RuntimeInformation.OSDescription,
            ["level"] = level,
            ["source"] = source,
            ["tags"] = allTags,
            ["breadcrumbs"] = crumbs,
        };
    }

    /// <summary>
    /// Recursion follows InnerException down the chain, one level per nested object.
    /// </summary>
    private static JsonObject Describe(Exception e) => new()
    {
        ["type"] = e.GetType().FullName,
        ["message"] = e.Message,
        ["stack"] = e.StackTrace,
        ["inner"] = e.InnerException is { } inner ? Describe(inner) : null,
    };

    private void Queue(JsonObject report)
    {
        var json = report.ToJsonString();
        if (_options.PendingDirectory is not { } dir)
        {
            // Fire-and-forget: if this post fails, the report is not kept anywhere.
            _ = PostAsync(ErrorsPath, json, CancellationToken.None);
            return;
        }
        try
        {
            Directory.CreateDirectory(dir);
            // A 17-digit millisecond timestamp comes first, so ordinal name order matches write
            // order.
            var name = $"{_clock():yyyyMMddHHmmssfff}-{report["id"]}.json";
            File.WriteAllText(Path.Combine(dir, name), json);
            // SkipLast keeps the newest MaxPending files; with the default 50 and 52 files, the
            // two oldest are deleted.
            foreach (var extra in Pending(dir).SkipLast(_options.MaxPending)) TryDelete(extra);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            _log?.Warn("telemetry", "отчёт не записан в очередь", e);
            return;
        }
        // Reached only after a successful write; a failed write returns before any send starts.
        _ = SendPendingAsync(CancellationToken.None);
    }

    /// <summary>
    /// Files whose names start with '_' are not treated as reports.
    /// </summary>
    private static List<string> Pending(string dir) => Directory.Exists(dir)
        ? Directory.GetFiles(dir, "*.json").Where(f => !Path.GetFileName(f).StartsWith('_')).Order(StringComparer.Ordinal).ToList()
        : [];

    private static void TryDelete(string file)
    {
        // Delete failures are swallowed, and the file stays for a later pass.
        try { File.Delete(file); } catch (IOException) { } catch (UnauthorizedAccessException) { }
    }
}
