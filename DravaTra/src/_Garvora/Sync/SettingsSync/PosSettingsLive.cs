using System.Text.Json.Nodes;
using DravaTra.Catalog;
using DravaTra.SettingsSync;

namespace Garvora.Sync.SettingsSync;

/// <summary>
/// Live view settings: a change another device saves reaches this register as a
/// <c>pos.settings.changed</c> push (<c>{file, locationId, rev, sections, by}</c>) and is shown
/// without a restart — but never during a payment (it waits for the payment to close) or while
/// the window is minimised (it waits for the window to come back). A push for another location,
/// for a revision already shown, or touching only sections this register overrides with its own
/// choice shows nothing new. Pushes missed while offline are caught by a conditional read at the
/// fallback triggers (reconnect, window back). Passes run one at a time.
/// </summary>
public sealed class PosSettingsLive(PosSettingsLiveOptions o) : IDisposable
{
    private const string ChangedType = "pos.settings.changed";

    private readonly object _gate = new();
    private readonly SemaphoreSlim _pass = new(1, 1);
    private readonly CancellationTokenSource _life = new();
    private readonly Dictionary<string, int> _shown = new(StringComparer.Ordinal);
    private readonly Dictionary<string, int> _wanted = new(StringComparer.Ordinal);
    private readonly Dictionary<string, string> _etags = new(StringComparer.Ordinal);
    private readonly Dictionary<string, (string Kind, string Since)> _status = new(StringComparer.Ordinal);
    private string? _lastError;
    private bool _started;

    /// <summary>The location whose live state changed.</summary>
    public event Action<string?>? StatusChanged;

    /// <summary>Starts listening and checks the open location once.</summary>
    public void Start()
    {
        _started = true;
        Kick(check: true);
    }

    /// <summary>The register showed settings of <paramref name="locationId"/> (from any path).</summary>
    public void NoteShown(string locationId, PosViewSettings view)
    {
        lock (_gate)
        {
            _shown[locationId] = Math.Max(_shown.GetValueOrDefault(locationId), view.Rev);
            if (_wanted.GetValueOrDefault(locationId) <= _shown[locationId]) _wanted.Remove(locationId);
        }
        StatusChanged?.Invoke(locationId);
    }

    /// <summary>This register itself saved revision <paramref name="rev"/>: its own echo will not be applied again.</summary>
    public void NoteApplied(string locationId, int rev)
    {
        lock (_gate) _shown[locationId] = Math.Max(_shown.GetValueOrDefault(locationId), rev);
        StatusChanged?.Invoke(locationId);
    }

    public void OnMessage(string type, JsonNode? data)
    {
        if (type != ChangedType || data is not JsonObject d) return;
        if (Str(d["file"]) is { } file && file != "pos-settings") return;
        var loc = Str(d["locationId"]);
        if (loc is null || loc != o.LocationId()) return;
        var rev = d["rev"] is JsonValue r && r.TryGetValue<int>(out var n) ? n : (int?)null;
        var sections = (d["sections"] as JsonArray)?.Select(Str).OfType<string>().ToList() ?? [];
        lock (_gate)
        {
            if (rev is { } known && known <= _shown.GetValueOrDefault(loc)) return;
            var overrides = o.Overrides();
            if (sections.Count > 0 && sections.All(s => overrides.Contains(s)))
            {
                // Every changed part is overridden here: nothing to show, but the revision is seen.
                if (rev is { } seen) _shown[loc] = seen;
                o.Log($"ред. {rev} {loc}: только перекрытые разделы ({string.Join(",", sections)})");
                return;
            }
            _wanted[loc] = Math.Max(_wanted.GetValueOrDefault(loc), rev ?? _shown.GetValueOrDefault(loc) + 1);
        }
        o.Log($"ред. {rev} {loc}: {string.Join(",", sections)}");
        Kick(check: false);
    }

    /// <summary>A fallback moment (<see cref="FallbackTrigger"/>): waiting settings are shown if they now may be, and the file is checked for a missed change.</summary>
    public void OnTrigger(string trigger)
    {
        o.Log("проверка: " + trigger);
        Kick(check: true);
    }

    /// <summary>A payment closed: settings that waited for it are shown now.</summary>
    public void PaymentClosed()
    {
        bool waiting;
        lock (_gate) waiting = _wanted.Count > 0;
        if (waiting) Kick(check: false);
    }

    /// <summary>The register's own overrides changed: its live state reads differently.</summary>
    public void OverridesChanged() => StatusChanged?.Invoke(o.LocationId());

    /// <summary>
    /// The live state of a location for the register report, <c>{kind}@{since}</c>: <c>waiting</c>
    /// (newer settings wait for a payment, the window or the network), <c>error</c>,
    /// <c>overridden</c> (shown, with the register's own choices over some), <c>live</c>; null when
    /// nothing was shown there yet. <c>since</c> is the report time at which this kind was first seen.
    /// </summary>
    public string? Status(string locationId, string nowIso)
    {
        lock (_gate)
        {
            string kind;
            if (_wanted.ContainsKey(locationId)) kind = _lastError is null ? "waiting" : "error";
            else if (!_shown.ContainsKey(locationId)) return null;
            else kind = o.Overrides().Count > 0 ? "overridden" : "live";
            if (!_status.TryGetValue(locationId, out var s) || s.Kind != kind) _status[locationId] = s = (kind, nowIso);
            return s.Kind + "@" + s.Since;
        }
    }

    private void Kick(bool check)
    {
        if (!_started || _life.IsCancellationRequested) return;
        _ = Task.Run(() => PassAsync(check));
    }

    private async Task PassAsync(bool check)
    {
        var ct = _life.Token;
        try { await _pass.WaitAsync(ct).ConfigureAwait(false); }
        catch (OperationCanceledException) { return; }
        string? loc = null;
        try
        {
            loc = o.LocationId();
            if (loc is null) return;
            int wanted, shown;
            string? etag;
            lock (_gate)
            {
                wanted = _wanted.GetValueOrDefault(loc);
                shown = _shown.GetValueOrDefault(loc);
                etag = _etags.GetValueOrDefault(loc);
            }
            if (!check && wanted <= shown) return;
            if (Blocker() is { } why)
            {
                o.Log($"{loc}: настройки ждут ({why})");
                return;
            }
            var (text, newTag) = await o.Read(loc, wanted > shown ? null : etag, ct).ConfigureAwait(false);
            if (text is null) return;
            var view = await o.Compose(text, ct).ConfigureAwait(false);
            lock (_gate)
            {
                if (newTag is not null) _etags[loc] = newTag;
                else _etags.Remove(loc);
            }
            if (view is null || view.Rev <= shown) return;
            await o.Apply(loc, view).ConfigureAwait(false);
            lock (_gate)
            {
                _shown[loc] = Math.Max(_shown.GetValueOrDefault(loc), view.Rev);
                if (_wanted.GetValueOrDefault(loc) <= view.Rev) _wanted.Remove(loc);
                _lastError = null;
            }
            o.Log($"{loc}: показана ред. {view.Rev}");
            await o.RenderPass().ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested) { }
        catch (Exception e)
        {
            lock (_gate) _lastError = e.Message;
            o.Log($"{loc}: настройки не прочитаны: {e.Message}");
        }
        finally
        {
            _pass.Release();
            if (loc is not null) StatusChanged?.Invoke(loc);
        }
    }

    /// <summary>Why settings may not be shown now; null when they may. A screen not wired yet counts as not ready.</summary>
    private string? Blocker()
    {
        try { return o.PaymentOpen() ? "оплата" : !o.Active() ? "окно свёрнуто" : null; }
        catch (NullReferenceException) { return "экран не готов"; }
    }

    private static string? Str(JsonNode? n) => n is JsonValue v && v.TryGetValue<string>(out var s) && s.Length > 0 ? s : null;

    /// <summary>Stops: no pass starts any more and a running one is cancelled.</summary>
    public void Dispose() => _life.Cancel();
}
