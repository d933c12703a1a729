/*
 * Collects a device snapshot in the background: once at start, then every 15 s or sooner when
 * poked. A gate decides whether each snapshot is the first, a quiet update or a real change. The
 * first and changed snapshots are logged and published through Current, and only a change
 * re-applies the touch-screen preference through the source's Post. Separately, one profile line
 * is logged whenever view settings load, and a line identical to the last one is skipped.
 */
using System.Text.Json.Nodes;
using Garvora.Core.Support;
using DravaTra.Data;
using DravaTra.Catalog;
using DravaTra.App.Ui;
using Garvora.Device;

namespace DravaTra.App.Session;

/// <summary>Паспорт устройства Windows: периодический сбор снимка, публикация изменений,
/// строка профиля в логе и пересчёт профиля касания после смены мониторов.</summary>
public sealed class PosDeviceReportModel
{
    static readonly TimeSpan SampleEvery = TimeSpan.FromSeconds(15);
    static readonly TimeSpan FirstWait = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Set to 1 by Start through Interlocked.Exchange, so concurrent or repeated Start calls launch
    /// only one loop and one subscription.
    /// </summary>
    int _started;
    PosSession _s;
    /// <summary>
    /// Continuations run asynchronously, so code awaiting FirstAsync does not run inline inside
    /// Publish.
    /// </summary>
    readonly TaskCompletionSource _first;
    /// <summary>
    /// The maximum count is 1, so any number of pokes during one wait collapse into a single extra
    /// sample.
    /// </summary>
    readonly SemaphoreSlim _poke;
    readonly DravaTra.Data.PosDeviceReportGate _gate;

    // Последняя записанная строка профиля: повтор не пишется.
    string? _profileLine;

    public PosDeviceReportModel(PosSession session)
    {
        _s = session;
        _first = new(TaskCreationOptions.RunContinuationsAsynchronously);
        _poke = new(0, 1); _gate = new();
        Current = new(null);
    }

    public StateCell<JsonObject?> Current { get; }

    public string? Kind => PosDeviceReport.Kind(Current.Value);

    DateTimeOffset Now() => DateTimeOffset.UtcNow;

    public void Start()
    {
        if (Interlocked.Exchange(ref _started, 1) == 1) return;
        // A failure to watch monitor changes is logged and startup continues; sampling then relies
        // only on the timer and explicit pokes.
        try { PosDeviceReportSource.Watch(Poke); }
        catch (Exception ex) { _s.Log.Warn("device", "паспорт: подписка на смену мониторов", ex); }
        _s.Controller.ViewSettingsLoaded += LogProfile;
        var taking = _s.Controller.Taking.Value;
        if (taking is { Active: true, Location: { } loc }) LogProfile(loc.Id, taking.View);
        _ = LoopAsync(_s.Life);
    }

    void LogProfile(string locationId, PosViewSettings v)
    {
        try { LogProfileCore(locationId, v); }
        catch (Exception ex) { _s.Log.Warn("pos.device", "pos.device.profile: не записан", ex); }
    }

    void LogProfileCore(string locationId, PosViewSettings v)
    {
        var active = v.Workspace;
        // Example: location=L1 with no workspace gives "pos.device.profile location=L1 workspace=-
        // source=…"; key and rejected appear only when present. Because Kind is included, a
        // changed device kind produces a new line.
        var line = $"pos.device.profile location={locationId} workspace={active.Workspace?.Id ?? "-"} source={PosWorkspaces.Wire(active.Source)}"
            + (active.TargetKey is { } k ? $" key={k}" : "")
            + (active.Rejected.Count > 0 ? $" rejected={string.Join(",", active.Rejected)}" : "")
            + $" kind={Kind} form={PosWorkspaces.Wire(_s.FormFactor)}";
        if (line == _profileLine) return;
        _profileLine = line;
        _s.Log.Info("pos.device", line);
    }

    /// <summary>Запросить внеочередной сбор.</summary>
    public void Poke() { try { _poke.Release(); } catch (SemaphoreFullException) { } }

    /// <summary>Дождаться первого снимка, по умолчанию не дольше 10 с.</summary>
    public async Task FirstAsync(TimeSpan? max = null, CancellationToken ct = default)
    {
        // A timeout is swallowed, so the call returns normally even without a snapshot;
        // cancellation through ct is not caught and reaches the caller.
        try { await _first.Task.WaitAsync(max ?? FirstWait, ct); }
        catch (TimeoutException) { }
    }

    async Task LoopAsync(CancellationToken ct)
    {
        try
        {
            while (!ct.IsCancellationRequested)
            {
                // Samples first and then waits, so the first snapshot is taken immediately; the
                // wait ends on a poke or after 15 s, and both outcomes lead to the next sample.
                await SampleAsync();
                await _poke.WaitAsync(SampleEvery, ct);
            }
        }
        catch (OperationCanceledException) { }
    }

    async Task SampleAsync()
    {
        JsonObject? device;
        try
        {
            var snap = await PosDeviceReportSource.CollectAsync(_s);
            device = snap is null ? null : PosDeviceReport.Build(snap, Now());
        }
        catch (Exception ex) { _s.Log.Warn("device", "паспорт устройства не собран", ex); return; }
        if (device is not null) Offer(device, Now());
    }

    void Offer(JsonObject device, DateTimeOffset now)
    {
        var was = Current.Value;
        switch (_gate.Offer(was, device, now))
        {
            case DravaTra.Data.PosDeviceOffer.First: Publish(device, null); break;       // первый снимок процесса
            // A quiet update replaces the value without logging or completing _first.
            case DravaTra.Data.PosDeviceOffer.Quiet: Current.Value = device; break;       // молча обновить значение
            case DravaTra.Data.PosDeviceOffer.Changed: Publish(device, was); break;       // реальная смена — все подписчики
        }
    }

    void Publish(JsonObject device, JsonObject? was)
    {
        Current.Value = device;
        _first.TrySetResult();
        _s.Log.Info("pos.device",
            $"pos.device.{(was is null ? "report" : "changed")} {DravaTra.Data.PosDeviceReport.Describe(device)}");
        // The first report never triggers the touch-screen recompute; only a change from an
        // earlier snapshot does.
        if (was is null) return;
        PosDeviceReportSource.Post(() =>
        { try { _s.SetTouchScreen(_s.Prefs.TouchScreen); }
          catch (Exception ex) { _s.Log.Warn("device", "пересчёт профиля после смены мониторов", ex); } });
    }
}
