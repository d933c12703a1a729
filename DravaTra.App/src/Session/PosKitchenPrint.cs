/*
 * Prints kitchen tickets from the till in response to order signals. Observe gathers successful
 * order signals into a per-order Pending draft. Debounce waits for a quiet pause, or goes at once
 * for a reprint, and then FlushAsync plans station jobs. Those jobs print either instantly from
 * the local snapshot, with the cloud claim written afterwards by RecordAsync, or through the
 * claim-and-poll flow in RunFlowAsync. Shared dictionaries are guarded by _gate, and Serialized
 * chains the work of each order so its jobs run one after another. Claimed but undelivered prints
 * and unfinished change orders are saved to disk and replayed by PumpAsync, RunDueAsync and
 * RecoverOneAsync, while the printed-lines ledger is cloned per run, merged back and saved.
 */
using System.Diagnostics;
using System.Text.Json.Nodes;
using Garvora.Core.Models;
using Garvora.Core.Signal;
using Garvora.Orders.Bill;
using Garvora.Orders.KitchenPaper;
using Garvora.Orders.Pay;
using DravaTra.App;

namespace DravaTra.App.Session;

/// <summary>
/// Печать кухонных комплектов с кассы: сигналы заказа копятся в черновик,
/// после паузы тишины уходят заданиями по станциям; напечатанное ведётся в
/// журнале, недоставленная печать повторяется из очереди на диске.
/// </summary>
public sealed class PosKitchenPrint : IDisposable
{
  /// <summary>
  /// Every outside dependency comes through this bundle: clock, delays, cloud canon and claims, LAN
  /// and relay printing, settings, menus and file paths.
  /// </summary>
  private readonly PosKitchenPrintPorts _p;
  /// <summary>
  /// Guards every in-memory collection and the ledger. File writes take _fileGate first and this
  /// lock inside it, never the other way round.
  /// </summary>
  private readonly Lock _gate = new ();
  /// <summary>
  /// Drafts still collecting signals, keyed by order id. A draft leaves this map when Debounce or
  /// PrintAskedAsync takes it for printing, or when DropAsked drops it.
  /// </summary>
  private readonly Dictionary<string, Pending> _pending = new (StringComparer.Ordinal);
  /// <summary>Последнее непустое меню по точке.</summary>
  private readonly Dictionary<string, PosKitchenMenu> _menus = new (StringComparer.Ordinal);

  /// <summary>
  /// Цепочки печати по заказу: задания одного заказа идут по одному,
  /// разные заказы — параллельно.
  /// </summary>
  private readonly Dictionary<string, Task> _chains = new (StringComparer.Ordinal);

  private readonly CancellationTokenSource _life = new ();
  /// <summary>Снимок _life.Token — для фоновых задач жизни.</summary>
  private readonly CancellationToken _lifeToken;
  /// <summary>
  /// Undelivered station batches keyed by op id. The map is mirrored to the outbox file on every
  /// change, so entries survive a restart.
  /// </summary>
  private readonly Dictionary<string, PosKitchenRetry> _outbox =
    new (StringComparer.Ordinal);
  /// <summary>
  /// Op ids, and "recover:" plus order id keys, that already have a retry in flight. This keeps the
  /// pump and RetryNowAsync from starting the same retry twice.
  /// </summary>
  private readonly HashSet<string> _retrying = new (StringComparer.Ordinal);

  /// <summary>Заказы, печать которых надо будет восстановить после перезапуска.</summary>
  private readonly Dictionary<string, PosKitchenPendingOrder> _waiting =
    new (StringComparer.Ordinal);

  /// <summary>Срок следующей попытки восстановить печать заказа.</summary>
  private readonly Dictionary<string, long> _recover = new (StringComparer.Ordinal);

  /// <summary>Гонит цикл ретрая без ожидания тика. Берется и меняется под _gate.</summary>
  private TaskCompletionSource _kick = new (TaskCreationOptions.RunContinuationsAsynchronously);
  /// <summary>
  /// Set by Kick so the next pump round treats every outbox entry as due, whatever its NextAt.
  /// </summary>
  private bool _kickForce;
  /// <summary>
  /// Serializes the snapshot-and-write pairs in SaveOutbox and SavePending, so an older snapshot
  /// cannot overwrite a newer file.
  /// </summary>
  private readonly Lock _fileGate = new ();
  /// <summary>
  /// Last KDS settings JSON received from the cloud, with the time it arrived. SettingsAsync and
  /// StationNameOf fall back to it when the cloud cannot be read.
  /// </summary>
  private (string Json, DateTimeOffset At) _settings;
  private readonly string? _outboxPath;
  private readonly string? _pendingPath;
  /// <summary>
  /// True while the cashier's input window is open. Change signals that arrive meanwhile mark their
  /// draft AskHeld.
  /// </summary>
  private bool _askHold;
  /// <summary>
  /// 0 until Dispose runs, then 1. Dispose swaps it atomically so the teardown runs once.
  /// </summary>
  private int _disposed;
  /// <summary>Заказы, чья печать ждёт решения кассира.</summary>
  private readonly Dictionary<string, Pending> _asked = new (StringComparer.Ordinal);
  /// <summary>Список устройств точки с моментом чтения.</summary>
  private readonly Dictionary<string, (long At, JsonNode? Devices)> _devices =
    new (StringComparer.Ordinal);

  /// <summary>
  /// Device lists are cached for 60 seconds per location. RetryOneAsync also adds this amount as a
  /// grace period after the retry deadline.
  /// </summary>
  public const int CapsTtlMs = 60_000;
  /// <summary>
  /// Reason codes PrintOneAsync returns when no relay is available. ReasonCode passes them through
  /// unchanged.
  /// </summary>
  public const string NoBridge = "no bridge";
  public const string Unreachable = "bridge unreachable";
  /// <summary>
  /// A job queued at the bridge must show at least this many attempts before WatchAndFailover moves
  /// it to the backup printer.
  /// </summary>
  public const int FailoverMinAttempts = 2;

  /// <summary>
  /// The ledger is loaded first. Outbox and pending file paths default to files next to the ledger,
  /// and stay null, with persistence off, when neither a path nor a ledger folder is given.
  /// </summary>
  public PosKitchenPrint(PosKitchenPrintPorts ports)
  {
    _p = ports;
    _lifeToken = _life.Token;
    _ledger = LoadLedger();
    var folder = ports.LedgerPath is { } p ? Path.GetDirectoryName(p) : null;
    _outboxPath = ports.OutboxPath ?? (folder is null ? null : Path.Combine(folder, "kitchen-print-outbox.json"));
    _pendingPath = ports.PendingPath ?? (folder is null ? null : Path.Combine(folder, "kitchen-print-pending.json"));
    // Restored outbox entries get NextAt equal to start, so the first pump round retries them at
    // once. Restored orders are queued for recovery at the same moment.
    var start = _p.Now().ToUnixTimeMilliseconds();
    foreach (var entry in PosKitchenPrintFiles.FromOutboxJson(
               PosKitchenPrintFiles.Read(_outboxPath)))
    {
      _outbox[entry.OpId] = entry with { NextAt = start };
    }
    foreach (var entry in PosKitchenPrintFiles.FromPendingJson(
               PosKitchenPrintFiles.Read(_pendingPath), start))
    {
      _waiting[entry.OrderId] = entry;
      _recover[entry.OrderId] = start;
    }
    // With ManualRetry set, no background pump runs, and retries happen only through
    // RetryNowAsync.
    if (!ports.ManualRetry)
    {
      _ = PumpAsync();
    }
  }

  /// <summary>Записи не доставленной печати — снимок для экрана.</summary>
  public IReadOnlyList<PosKitchenRetry> Outbox
  {
    // Returns a copy taken under the lock, so the caller can enumerate it while printing goes on.
    get { lock (_gate) return [.. _outbox.Values]; }
  }
  /// <summary>Заказы, печать которых ещё может понадобиться восстановить.</summary>
  public IReadOnlyList<string> Waiting
  {
    get { lock (_gate) return [.. _waiting.Keys]; }
  }

  /// <summary>
  /// Notice texts built from a station name. The caller can replace them, for example to localize
  /// them.
  /// </summary>
  public Func<string, string> QueuedText { get; set; } = station => station + ": queued";
  public Func<string, string> FailedText { get; set; } = station => station + ": not printed";
  public Func<string, string> NoBridgeText { get; set; } = station => station + ": no bridge";

  /// <summary>
  /// Short user-facing messages, such as a station queued or not printed, built with the text
  /// functions above.
  /// </summary>
  public event Action<string>? Notice;
  /// <summary>Проблема печати: код коротко, детали — в журнал.</summary>
  public event Action<string, string>? Problem;
  /// <summary>Завершение одного станционного задания.</summary>
  public event Action<PosKitchenPrinted>? Printed;
  /// <summary>След решений — только для диагностики.</summary>
  public event Action<string>? Trace;

  /// <summary>
  /// Returns the live ledger object, not a copy. Only the reference is read under the lock.
  /// </summary>
  public KitchenPrintLedger Ledger
  {
    get { lock (_gate) return _ledger; }
  }

  private KitchenPrintLedger _ledger;

  /// <summary>
  /// Reads the menu for a location and caches the last non-empty one. An empty or failing read
  /// falls back to the cached menu, and a null location gives the empty menu.
  /// </summary>
  private PosKitchenMenu MenuOf(string? loc)
  {
    if (loc is null)
    {
      return PosKitchenMenu.Empty;
    }

    PosKitchenMenu menu;
    try
    {
      menu = _p.Menu(loc);
    }
    catch (Exception)
    {
      menu = PosKitchenMenu.Empty;
    }

    lock (_gate)
    {
      // A menu with no categories is never cached, so a temporary empty answer cannot replace a
      // good menu.
      if (menu.CategoryOf.Count > 0)
      {
        _menus[loc] = menu;
      }
      else if (_menus.TryGetValue(loc, out var known))
      {
        menu = known;
      }
    }

    return menu;
  }

  /// <summary>
  /// Облако отказало сигналу, по которому бумага уже ушла: только сообщить.
  /// </summary>
  public void Rejected(SignalCommand cmd, SignalResult res)
  {
    if (cmd.Target is not SignalTarget.Order order)
    {
      return;
    }

    var (kind, _) = PosKitchenSignals.Classify(cmd);
    if (kind == PosKitchenSignalKind.None)
    {
      return;
    }

    Trace?.Invoke($"order={order.OrderId} {order.Action}: printed at journal, cloud refused ({res.Error ?? res.DeliveryStatus})");
    Problem?.Invoke("refused-after-paper", ReasonCode(res.Error));
  }

  /// <summary>Окно ввода открыто: печать изменений ждёт решения кассира.</summary>
  public void HoldAsk(bool on)
  {
    lock (_gate)
    {
      _askHold = on;
    }
  }

  /// <summary>Ждёт ли печать заказа решения кассира.</summary>
  public bool HasAsked(string orderId)
  {
    lock (_gate) return _asked.ContainsKey(orderId);
  }

  /// <summary>
  /// Кассир решил печатать: дождаться отложенного черновика и напечатать его.
  /// Возвращает число заданий, которые что-то напечатали, или null, если печатать нечего.
  /// </summary>
  public async Task<int?> PrintAskedAsync(string orderId, CancellationToken ct = default)
  {
    Pending? p = null;
    for (var i = 0; i < 400 && p is null; i++)
    {
      lock (_gate)
      {
        if (_asked.Remove(orderId, out var asked))
        {
          p = asked;
          break;
        }

        if (_pending.TryGetValue(orderId, out var mine) && mine.AskHeld
            && _pending.Remove(orderId))
        {
          p = mine;
          break;
        }

        // No draft and no running chain means nothing is coming for this order, so waiting longer
        // is pointless.
        if (!_pending.ContainsKey(orderId) && !_chains.ContainsKey(orderId))
        {
          break;
        }
      }

      if (p is null)
      {
        await _p.Delay(25, ct).ConfigureAwait(false);
      }
    }

    if (p is null)
    {
      return null;
    }

    // Clears the hold first so FlushAsync goes past the ask check and actually prints.
    p.AskHeld = false;
    var sent = 0;
    // Counts Printed events for this order, compared case-insensitively, whose outcome shows that
    // something was sent. Interlocked is needed because events can arrive from other threads.
    void Count(PosKitchenPrinted e)
    {
      if (string.Equals(e.OrderId, orderId, StringComparison.OrdinalIgnoreCase)
        && e.Outcome is not ("skipped" or "nothing"))
      {
        Interlocked.Increment(ref sent);
      }
    }

    Printed += Count;
    try
    {
      // Runs in the order's chain, so it cannot overlap a debounce flush or a retry for the same
      // order.
      await Serialized(orderId, () => FlushAsync(orderId, p, _lifeToken)).ConfigureAwait(false);
    }
    finally
    {
      Printed -= Count;
      // During shutdown the order stays in the pending file so it can be recovered after a
      // restart.
      if (!_lifeToken.IsCancellationRequested)
      {
        Forget(orderId);
      }
    }

    return sent;
  }

  /// <summary>Кассир отказался: отложенная печать заказа снимается.</summary>
  public void DropAsked(string orderId)
  {
    lock (_gate)
    {
      _asked.Remove(orderId);
      if (_pending.TryGetValue(orderId, out var p) && p.AskHeld)
      {
        _pending.Remove(orderId);
      }
    }
  }

  /// <summary>
  /// Сигнал Заказа только что передан: копим черновик и откладываем печать.
  /// </summary>
  public void Observe(SignalCommand cmd, SignalResult res)
  {
    if (!res.Success || cmd.Target is not SignalTarget.Order order)
    {
      return;
    }

    var (kind, reprint) = PosKitchenSignals.Classify(cmd);
    Trace?.Invoke($"signal {order.Action} → {kind} order={order.OrderId}");
    if (kind is PosKitchenSignalKind.None)
    {
      return;
    }

    long version;
    string? loc;
    lock (_gate)
    {
      if (!_pending.TryGetValue(order.OrderId, out var p))
      {
        p = _pending[order.OrderId] = new Pending
        {
          Domain = order.DomainFolder,
          LocationId = cmd.LocationId,
        };
      }

      // A draft created before the location was known picks it up from a later signal or, failing
      // that, from the order location lookup. A failing lookup leaves the location null.
      if (p.LocationId is null)
      {
        p.LocationId = cmd.LocationId;
      }

      if (p.LocationId is null)
      {
        try
        {
          p.LocationId = _p.OrderLocation(order.OrderId);
        }
        catch (Exception)
        {
        }
      }

      loc = p.LocationId;
      // Only change signals are held for the cashier. Create and reprint signals are not held.
      if (_askHold && kind == PosKitchenSignalKind.Change)
      {
        p.AskHeld = true;
      }

      // A reprint only sets flags and is not added to Sent. QuietFor and the create check
      // therefore see only real order signals.
      if (kind == PosKitchenSignalKind.Reprint)
      {
        p.Reprint = true;
        p.ReprintOf = reprint;
      }
      else
      {
        p.Sent.Add(cmd);
      }

      version = ++p.Version;
    }

    // Called for its side effect of refreshing the menu cache before the flush needs it.
    MenuOf(loc);
    if (kind == PosKitchenSignalKind.Change)
    {
      // Change orders are written to the pending file so their print can be recovered if the app
      // stops before paper.
      Remember(order.OrderId, order.DomainFolder, loc);
    }
    Kick();
    // Started without being awaited. Its errors are reported through Problem inside Debounce
    // itself.
    Debounce(order.OrderId, version, kind == PosKitchenSignalKind.Reprint);
  }

  /// <summary>
  /// Черновик уходит на кухню после паузы тишины; перепечатка — сразу.
  /// </summary>
  private async Task Debounce(string orderId, long version, bool now)
  {
    try
    {
      if (!now)
      {
        var sending = 0;
        while (sending < 30_000 && Sending(orderId))
        {
          await _p.Delay(25, _life.Token).ConfigureAwait(false);
          sending += 25;
        }

        // If the send wait already took time, the quiet pause is skipped, because the draft stayed
        // untouched during that wait.
        if (sending > 0)
        {
          Trace?.Invoke($"order={orderId} draft send — waited {sending} ms");
        }
        else
        {
          await _p.Delay(QuietFor(orderId), _life.Token).ConfigureAwait(false);
        }
      }

      var waited = 0;
      while (!now && waited < 600_000 && string.Equals(
        _p.LiveEditingOrderId(), orderId, StringComparison.OrdinalIgnoreCase))
      {
        await _p.Delay(1000, _life.Token).ConfigureAwait(false);
        waited += 1000;
      }

      if (waited > 0)
      {
        Trace?.Invoke($"order={orderId} live edit — waited {waited} ms");
      }

      Pending? p;
      lock (_gate)
      {
        // A reprint flushes whatever draft exists, whatever its version. A normal debounce prints
        // only if no newer signal came in.
        if (!_pending.TryGetValue(orderId, out p)
          || (!now && p.Version != version))
        {
          return;
        }

        // The draft is taken out before printing, so signals during the flush start a new draft
        // and a new debounce.
        _pending.Remove(orderId);
      }

      try
      {
        await Serialized(orderId, () =>
          FlushAsync(orderId, p, _lifeToken)).ConfigureAwait(false);
        return;
      }
      finally
      {
        // On shutdown the pending entry stays on disk for recovery.
        if (!_lifeToken.IsCancellationRequested)
        {
          Forget(orderId);
        }
      }
    }
    catch (OperationCanceledException)
    {
    }
    catch (Exception ex)
    {
      Problem?.Invoke("flush", ex.GetType().Name);
    }
  }

  /// <summary>
  /// A failing check counts as not sending, so the debounce never stalls on a broken port.
  /// </summary>
  private bool Sending(string orderId)
  {
    try
    {
      return _p.SendingOrder(orderId);
    }
    catch (Exception)
    {
      return false;
    }
  }

  /// <summary>Пауза тишины: для заказа из одних сигналов создания — не дольше CreateQuietMs.</summary>
  private int QuietFor(string orderId)
  {
    lock (_gate)
    {
      return _pending.TryGetValue(orderId, out var p) && p.Sent.Count > 0
          && p.Sent.All(c => c.Target is SignalTarget.Order o && o.Action == "create")
        ? Math.Min(_p.QuietMs, _p.CreateQuietMs)
        : _p.QuietMs;
    }
  }

  /// <summary>
  /// Поставить запуск после последнего запущенного задания того же ключа.
  /// </summary>
  private Task Serialized(string key, Func<Task> run)
  {
    Task next;
    lock (_gate)
    {
      var previous = _chains.GetValueOrDefault(key) ?? Task.CompletedTask;
      next = previous.ContinueWith(_ => run(), CancellationToken.None,
        TaskContinuationOptions.None, TaskScheduler.Default).Unwrap();
      _chains[key] = next;
    }

    next.ContinueWith(_ =>
    {
      lock (_gate)
      {
        if (_chains.GetValueOrDefault(key) == next)
        {
          _chains.Remove(key);
        }
      }
    }, TaskScheduler.Default);
    return next;
  }

  /// <summary>Ждет, пока не допечатаются уже начатые задания.</summary>
  public async Task IdleAsync()
  {
    for (var i = 0; i < 200; i++)
    {
      Task[] chains;
      bool pending;
      lock (_gate)
      {
        chains = [.. _chains.Values];
        pending = _pending.Count > 0;
      }

      if (chains.Length == 0 && !pending)
      {
        return;
      }

      if (chains.Length > 0)
      {
        await Task.WhenAll(chains).ConfigureAwait(false);
      }
      else
      {
        await Task.Delay(5).ConfigureAwait(false);
      }
    }
  }

  /// <summary>
  /// Fetches fresh KDS settings and caches them with a timestamp. Cancellation propagates, while
  /// any other failure falls back to the last cached JSON.
  /// </summary>
  private async Task<KitchenStations.Settings> SettingsAsync(CancellationToken ct)
  {
    string? fresh = null;
    try
    {
      fresh = await _p.KdsSettings(ct).ConfigureAwait(false);
    }
    catch (OperationCanceledException) { throw; }
    catch (Exception)
    {
      // Оффлайн: последний снимок из памяти
      fresh = null;
    }

    lock (_gate)
    {
      if (fresh is not null)
      {
        _settings = (fresh, _p.Now());
      }
      else
      {
        fresh = _settings.Json;
      }
    }

    return KitchenStations.ParseSettings(fresh);
  }

  // --- Замысел печати заказа ---

  /// <summary>
  /// Печать накопленного черновика заказа по станциям. false — канон
  /// восстановленного заказа не прочитался, попытка будет позже.
  /// </summary>
  private async Task<bool> FlushAsync(string orderId, Pending p, CancellationToken ct)
  {
    var instant = !p.Recovered;
    // Times the span from the first signal to paper. The timer is disposed in the finally block.
    var touch = instant ? PosPrintTouch.Begin(p.FirstTicks) : null;
    try
    {
      JsonObject? snapshot = null;
      var online = _p.CloudOnline();
      if (instant)
      {
        snapshot = LocalCanonOf(p.Domain, orderId);
        if (p.LocationId is null)
        {
          p.LocationId = snapshot?["locationId"] is JsonValue lv
            && lv.TryGetValue<string>(out var fromLocal) && fromLocal.Length > 0 ? fromLocal : null;
        }
      }

      // The cloud canon is read here only when the location is still unknown. That read also
      // leaves a snapshot, which lets the later waits loop be skipped.
      if (p.LocationId is null && online)
      {
        try
        {
          snapshot = await _p.Canon(p.Domain, orderId, ct).ConfigureAwait(false);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
          snapshot = null;
        }

        p.LocationId = snapshot?["locationId"] is JsonValue cv
          && cv.TryGetValue<string>(out var fromCloud) && fromCloud.Length > 0 ? fromCloud : null;
      }

      var loc = p.LocationId;

      // Печать изменений ждёт решения кассира
      if (p.AskHeld && loc is not null && _p.PrintOnSave(loc) == "ask")
      {
        lock (_gate)
        {
          _asked[orderId] = p;
        }

        Trace?.Invoke($"order={orderId} ask: paper waits for the cashier's choice");
        return true;
      }

      var now = _p.Now();
      var nowMs = now.ToUnixTimeMilliseconds();
      var settings = await SettingsAsync(ct).ConfigureAwait(false);
      var posAt = PosKitchenPrintPlan.PosStations(settings, loc, nowMs).Count;
      // Only a draft with real order signals, or a recovered order, gets a station or receipt
      // plan. A reprint-only draft has plan None and prints only the reprint part below.
      var remembered = p.Sent.Count > 0 || p.Recovered;
      var plan = remembered
        ? PosKitchenPrintPlan.PlanOf(loc is null ? "stations" : _p.PrintOnSave(loc), posAt)
        : PosKitchenPlanKind.None;
      Trace?.Invoke($"order={orderId} location={(loc is null ? "unknown" : "ok")} plan={plan} posStations={posAt} signals={p.Sent.Count} reprint={p.Reprint}"
        + (p.Recovered ? " recovered" : "") + (online ? "" : " cloud=off") + (instant ? " instant" : ""));
      // Stops when there is nothing to do: no plan and no reprint, or a reprint with no POS
      // stations here. A stations plan with zero POS stations stops too, unless a reprint is
      // pending.
      if (plan == PosKitchenPlanKind.None && (!p.Reprint || posAt <= 0))
      {
        return true;
      }

      if (plan == PosKitchenPlanKind.Stations && posAt == 0 && !p.Reprint)
      {
        return true;
      }

      var created = p.Sent.Any(c => c.Target is SignalTarget.Order o && o.Action == "create");
      IReadOnlyList<int> waits;
      // How long to wait for the cloud canon. No wait is needed when a snapshot exists, when
      // offline, or on the instant path. A fresh create waits through CanonWaitMs, and anything
      // else makes one immediate read.
      if (snapshot is not null || !online || instant)
      {
        waits = [];
      }
      else if (created)
      {
        waits = _p.CanonWaitMs;
      }
      else
      {
        waits = [0];
      }

      foreach (var wait in waits)
      {
        if (wait > 0)
        {
          await _p.Delay(wait, ct).ConfigureAwait(false);
        }

        try
        {
          snapshot = await _p.Canon(p.Domain, orderId, ct).ConfigureAwait(false);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
          snapshot = null;
        }

        if (snapshot is not null)
        {
          break;
        }
      }

      // Returning false makes RecoverOneAsync schedule another attempt instead of printing a
      // recovered order blindly.
      if (p.Recovered && snapshot is null)
      {
        Trace?.Invoke($"order={orderId} recovered: canon unreadable — later");
        return false;
      }

      // Заказ без номера и без стола: подождать номер из облака
      if (instant && created && online && NeedsNumber(PosKitchenOrder.Compose(snapshot, p.Sent)))
      {
        snapshot = await WaitNumberAsync(p.Domain, orderId, ct).ConfigureAwait(false) ?? snapshot;
      }

      var order = PosKitchenOrder.Compose(snapshot, p.Sent);
      var sent = new List<PosKitchenPaperSent>();
      var locale = _p.Locale();
      var menu = MenuOf(loc);
      var ruleLines = PosKitchenPrintPlan.LinesOf(order, menu, locale);
      var labels = _p.Labels();
      var common = PosKitchenPrintPlan.Common(order, orderId, labels, locale);
      var localTime = now.ToLocalTime().DateTime;
      // Station or receipt jobs are built only for planned drafts. The receipt plan sends a
      // changes headline to the target resolved for the location, or to the default receipt
      // printer.
      if (remembered && plan != PosKitchenPlanKind.None)
      {
        var (stName, changesOrder) = _p.ChangesLabels();
        KitchenPrintTarget target;
        var resolve = _p.ReceiptTarget;
        if (plan == PosKitchenPlanKind.Receipt && resolve is not null && loc is not null)
        {
          target = await resolve(loc, ct).ConfigureAwait(false);
        }
        else
        {
          target = new KitchenPrintTarget("receipt_printer", null, null);
        }

        var jobs = PosKitchenPrintPlan.Jobs(settings, loc, ruleLines,
          common with { Labels = labels with { ChangesOrder = changesOrder } },
          plan == PosKitchenPlanKind.Receipt ? "changes" : "stations",
          target, stName, localTime, nowMs, PaperFor(loc));
        Trace?.Invoke($"order={orderId} canon={(snapshot is null ? "none" : "ok")} lines={ruleLines.Count} jobs={jobs.Count}");

        Func<KitchenTicketData, KitchenDocument>? courseGate = null;
        if (plan == PosKitchenPlanKind.Stations)
        {
          // Course-fire lines come from the signal payloads. A course gate is used only when there
          // are fired lines and the kitchen.course paper setting enables it.
          var fired = KitchenCourseFire.FiredLines(p.Sent.Select(c => c.Payload));
          if (fired is not null)
          {
            var gate = PaperFor(loc)("kitchen.course");
            if (KitchenCourseFire.On(gate))
            {
              courseGate = KitchenCourseFire.Builder(
                KitchenCourseFire.CourseOf(ruleLines, fired), gate);
              Trace?.Invoke($"order={orderId} course fire — kitchen.course");
            }
          }
        }

        // The instant path prints touched lines right away and collects the papers for a cloud
        // claim afterwards. The recovered path goes through the claim-first flow of each station.
        if (instant)
        {
          var touched = PosKitchenPrintPlan.Touched(p.Sent);
          foreach (var job in jobs)
          {
            var paper = await PrintStationInstantAsync(orderId, p.Domain, loc, job, order,
              snapshot, touched, ct, courseGate).ConfigureAwait(false);
            if (paper is not null)
            {
              sent.Add(paper);
            }
          }

          Trace?.Invoke($"order={orderId} paper: first signal → bridge {PosPrintTouch.ElapsedMs(p.FirstTicks)} ms, cloud reads before paper: 0");
        }
        else
        {
          foreach (var job in jobs)
          {
            await PrintStationAsync(orderId, p.Domain, loc, job, order, snapshot, ct, courseGate).ConfigureAwait(false);
          }
        }
      }

      // Reprints print their documents directly, with no claim or ledger update, and each result
      // is reported.
      if (p.Reprint && p.ReprintOf is { } reprintOf)
      {
        foreach (var (job, opId, doc) in PosKitchenPrintPlan.Reprints(settings, loc, orderId,
          reprintOf.N, ruleLines, common with { Labels = labels }, localTime, nowMs, PaperFor(loc)))
        {
          var (outcome, reason) = await PrintDocAsync(loc, doc, opId, job.Target, ct).ConfigureAwait(false);
          Report(orderId, job, outcome, reason, opId);
        }
      }

      // Claims are written only for papers that actually went out on the instant path.
      if (sent.Count > 0)
      {
        await RecordAsync(orderId, p.Domain, loc, sent, ct).ConfigureAwait(false);
      }

      return true;
    }
    finally
    {
      touch?.Dispose();
    }
  }

  /// <summary>
  /// Заказ без номера и без стола, QR или счёта — кухне нечем его назвать.
  /// </summary>
  private static bool NeedsNumber(PosKitchenOrder o) =>
    (o.Fields["orderNumber"] is not JsonValue jv
      || jv.ToJsonString().Trim('"') is "" or "0")
    && string.IsNullOrWhiteSpace(o.Str("qrCodeName"))
    && string.IsNullOrWhiteSpace(o.Str("tableName"))
    && string.IsNullOrWhiteSpace(o.Str("qrCode"))
    && string.IsNullOrWhiteSpace(o.Str("tabName"));

  /// <summary>
  /// Polls the canon every NumberPollMs until a non-empty, non-zero orderNumber appears or
  /// NumberWaitMs passes, with a minimum of 1 ms. A timeout returns null, but cancellation from the
  /// caller still propagates.
  /// </summary>
  private async Task<JsonObject?> WaitNumberAsync(string domain, string orderId,
    CancellationToken ct)
  {
    var clock = Stopwatch.StartNew();
    using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
    cts.CancelAfter(Math.Max(1, _p.NumberWaitMs));
    try
    {
      for (;;)
      {
        JsonObject? snapshot;
        try
        {
          snapshot = await _p.Canon(domain, orderId, cts.Token).ConfigureAwait(false);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
          snapshot = null;
        }

        if (snapshot?["orderNumber"] is JsonValue jv
          && jv.ToJsonString().Trim('"') is { Length: > 0 } number and not "0")
        {
          Trace?.Invoke($"order={orderId} counter order — number after {clock.ElapsedMilliseconds} ms");
          return snapshot;
        }

        await _p.Delay(_p.NumberPollMs, cts.Token).ConfigureAwait(false);
      }
    }
    catch (OperationCanceledException) when (!ct.IsCancellationRequested)
    {
    }

    Trace?.Invoke($"order={orderId} counter order — no number in {clock.ElapsedMilliseconds} ms, printing without it");
    return null;
  }

  /// <summary>Снимок заказа из локального источника; сбой чтения — как будто снимка нет.</summary>
  private JsonObject? LocalCanonOf(string domain, string orderId)
  {
    // With no local source configured, null is returned.
    var read = _p.LocalCanon; if (read is null)return null;
    try
    {
      return read(domain, orderId);
    }
    catch (Exception ex) when (ex is not OutOfMemoryException)
    {
      Trace?.Invoke($"order={orderId} local canon: {ex.GetType().Name}");
      return null;
    }
  }

  /// <summary>
  /// Задание одной станции через заявку в облаке: заявка, сверка, печать и учёт в журнале.
  /// </summary>
  private async Task PrintStationAsync(string orderId, string domain,
    string? loc, PosKitchenJob job, PosKitchenOrder order, JsonObject? canon,
    CancellationToken ct, Func<KitchenTicketData, KitchenDocument>? build = null)
  {
    var lines = job.Lines;
    // When the order does not know its earlier lines, the base comes from what this screen's
    // ledger already sent to the station.
    if (!order.BaseKnown)
    {
      // База строк неизвестна — берём её из своего журнала
      KitchenPrintLedger seenLedger;
      lock (_gate)
      {
        seenLedger = _ledger.Clone();
      }

      var seenLines = KitchenLedger.StationSent(orderId, job.StationId, null, seenLedger,
        _p.Now().ToUnixTimeMilliseconds()).Item2;
      lines = PosKitchenPrintPlan.WithLedgerBase(lines, seenLines, order.Deleted);
    }

    KitchenPrintLedger ledger;
    lock (_gate)
    {
      ledger = _ledger.Clone();
    }

    var io = new Io(this, domain, orderId, loc);
    // The run works on a clone of the ledger, so concurrent runs for other orders never see
    // half-updated entries.
    var run = new KitchenPrintRun(orderId, job.StationId, lines,
      job.Ticket, ledger, job.Target, _p.DeviceId,
      canon?["kitchenPrints"]?.DeepClone(), null,
      _p.PollMs, _p.Now, build);
    var outcome = await RunFlowAsync(run, io, orderId, domain, loc, job.StationId, ct).ConfigureAwait(false);
    // After a print the run's entry replaces the shared one. After a skip, it is adopted only when
    // its batch number N is higher, so an older draft cannot roll the ledger back. A failure
    // leaves the ledger unchanged.
    if (outcome is not ("skipped" or "failed"))
    {
      lock (_gate)
      {
        var entry = ledger.Get(orderId, job.StationId);
        if (entry is not null)
        {
          _ledger.Set(orderId, job.StationId, entry);
        }
      }

      SaveLedger();
    }
    else if (outcome == "skipped")
    {
      lock (_gate)
      {
        var drafted = ledger.Get(orderId, job.StationId);
        if (drafted is not null && (_ledger.Get(orderId, job.StationId)?.N ?? 0) < drafted.N)
        {
          _ledger.Set(orderId, job.StationId, drafted);
        }
      }

      SaveLedger();
    }

    Report(orderId, job, outcome, io.LastReason, io.LastOpId);
  }

  /// <summary>
  /// Мгновенная печать станции без ожидания облака: только затронутые строки;
  /// заявка в облаке пишется потом.
  /// </summary>
  private async Task<PosKitchenPaperSent?> PrintStationInstantAsync(string orderId,
    string domain, string? loc, PosKitchenJob job, PosKitchenOrder order,
    JsonObject? canon, PosKitchenTouched touched, CancellationToken ct, Func<KitchenTicketData, KitchenDocument>? build)
  {
    var st = job.StationId;
    var prints = canon?["kitchenPrints"];
    var nowMs = _p.Now().ToUnixTimeMilliseconds();

    KitchenPrintLedger dledger;
    lock (_gate) dledger = _ledger.Clone();
    var eff = KitchenLedger.Effective(orderId, st, prints, dledger, nowMs);
    var seen = eff.Get(orderId, st)?.L ?? new JsMap<KitchenLedgerLine>();
    var lines = PosKitchenPrintPlan.TouchedOnly(job.Lines, touched, seen, order.Deleted);

    var run = new KitchenPrintRun(orderId, st, lines, job.Ticket, eff,
      job.Target, null, null, null,
      null, _p.Now, build);

    var step = run.Start();
    if (step is not KitchenPrintStep.Print pr)
    {
      Report(orderId, job, "skipped", null, null);
      return null;
    }

    // Checks whether the cloud already holds a claim for this op id. Either verdict, mine or
    // theirs, means this batch is known, so the canon's record is adopted and nothing prints.
    var expected = KitchenLedger.CanonEntry(prints, st)?.N ?? 0d;
    var verdict = KitchenLedger.ClaimVerdict(prints, st, pr.OpId, expected, _p.DeviceId);
    if (verdict is "mine" or "theirs")
    {
      // Эту партию облако уже знает — принять его учёт
      lock (_gate)
      {
        KitchenLedger.AdoptCanon(_ledger, orderId, st, prints, nowMs);
      }

      SaveLedger();
      Report(orderId, job, "skipped", null, pr.OpId);
      return null;
    }

    // The batch goes into the outbox before printing, so a crash or a failure mid-print leaves it
    // to the retry loop.
    var entry = Enlist(orderId, domain, loc, st, pr.OpId, pr.Batch);
    string outcome;
    string? reason = null;
    try
    {
      (outcome, reason) = await PrintDocAsync(loc, pr.Doc, pr.OpId,
        pr.Target, ct).ConfigureAwait(false);
    }
    catch (Exception ex) when (ex is not OperationCanceledException)
    {
      reason = ex.GetType().Name;
      outcome = "failed";
    }

    if (outcome == "failed")
    {
      Postpone(entry, "print");
      Report(orderId, job, outcome, reason, pr.OpId);
      return null;
    }

    // On success the outbox entry is removed and the run records the print. The ledger takes the
    // new entry only when its N is higher than the current one.
    Delist(entry.OpId);
    run.OnPrinted(outcome);
    lock (_gate)
    {
      if (eff.Get(orderId, st) is { } fe && (_ledger.Get(orderId, st)?.N ?? 0) < fe.N)
      {
        _ledger.Set(orderId, st, fe);
      }
    }

    SaveLedger();
    Report(orderId, job, outcome, reason, pr.OpId);
    return new PosKitchenPaperSent(st, pr.OpId, pr.Batch, outcome);
  }

  /// <summary>
  /// Учёт напечатанного в облаке после бумаги: заявка на каждую партию.
  /// Если партию уже забрал другой экран — снять свой дубль из очереди моста.
  /// </summary>
  private async Task RecordAsync(string orderId, string domain, string? loc,
    IReadOnlyList<PosKitchenPaperSent> papers, CancellationToken ct)
  {
    if (!_p.CloudOnline())
    {
      return;
    }

    foreach (var paper in papers)
    {
      for (var attempt = 0; attempt < 3; attempt++)
      {
        JsonObject? fresh;
        try
        {
          fresh = await _p.Canon(domain, orderId, ct).ConfigureAwait(false);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
          fresh = null;
        }

        if (fresh is null)
        {
          return;
        }

        var prints = fresh["kitchenPrints"];
        var entry = KitchenLedger.CanonEntry(prints, paper.StationId);
        var expected = entry?.N ?? 0d;
        var verdict = KitchenLedger.ClaimVerdict(prints, paper.StationId, paper.OpId,
          expected, _p.DeviceId);
        if (verdict == "mine")
        {
          break;
        }

        // Another screen already claimed this batch. Only a copy still queued at the bridge is
        // worth cancelling, and it is never claimed a second time.
        if (verdict == "theirs")
        {
          Trace?.Invoke($"{paper.OpId}: claimed by another screen after paper");
          if (paper.Outcome != "queued" || loc is null)
          {
            break;
          }

          var cancel = _p.CancelJob;
          if (cancel is null)
          {
            break;
          }

          try
          {
            if (!await cancel(loc, paper.OpId, ct).ConfigureAwait(false))
            {
              Trace?.Invoke($"{paper.OpId}: queued duplicate removed from bridge queue");
            }
            break;
          }
          catch (Exception e) when (e is not OperationCanceledException)
          {
            Trace?.Invoke($"{paper.OpId}: cancel {e.GetType().Name}");
            break;
          }
        }

        // The claim carries the expected previous batch number and the ledger lines this batch
        // produces, with a UTC millisecond timestamp.
        var planned = PosKitchenPrintPlan.AfterPaper(entry,
          paper.Batch);
        var op = new KitchenPrintClaimOp(
          KitchenLedger.StationKey(paper.StationId), paper.OpId,
          expected, _p.DeviceId,
          _p.Now().UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture),
          KitchenLedger.ClaimLinesOf(planned));
        bool claimed;
        try
        {
          claimed = await _p.Claim(domain, orderId,
            new JsonObject { ["kitchenPrintOp"] = op.ToJson(true) }, ct).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
          claimed = false;
        }

        if (!claimed)
        {
          break;
        }
      }
    }
  }

  /// <summary>
  /// Every outcome fires Printed. A queued or failed outcome also shows a notice, and a failure is
  /// reported as a Problem with its short code.
  /// </summary>
  private void Report(string orderId, PosKitchenJob job, string outcome, string? reason, string? opId)
  {
    Printed?.Invoke(new PosKitchenPrinted(orderId, job.StationId, outcome, reason, opId));
    if (outcome == "queued")
    {
      Notice?.Invoke(QueuedText(job.StationName));
      return;
    }

    if (outcome == "failed")
    {
      Notice?.Invoke(reason == NoBridge ? NoBridgeText(job.StationName) : FailedText(job.StationName));
      Problem?.Invoke("print", "station=" + job.StationId + " reason=" + ReasonCode(reason));
    }
  }

  /// <summary>
  /// Example: "no printer" stays "no printer", while a reason like "timeout" becomes "bridge error"
  /// and null or "" becomes "unknown".
  /// </summary>
  public static string ReasonCode(string? reason) => reason switch
  {
    null or "" => "unknown",
    NoBridge or Unreachable or "no printer" or "no location" or "relay: not ok" => reason,
    _ => "bridge error",
  };

  /// <summary>
  /// Returns a lookup of paper settings by document kind for the location. A missing or failing
  /// setting gives KitchenPaperSettings.None.
  /// </summary>
  private Func<string, KitchenPaperSettings> PaperFor(string? loc) => kind =>
  {
    try
    {
      return _p.Paper(kind, loc) ?? KitchenPaperSettings.None;
    }
    catch (Exception ex) when (ex is not OutOfMemoryException)
    {
      Trace?.Invoke($"paper {kind}: {ex.GetType().Name} — catalog defaults");
      return KitchenPaperSettings.None;
    }
  };

  /// <summary>
  /// Returns printer capabilities from the location's device list, cached for CapsTtlMs. A failed
  /// read is cached as null for the same time, and null comes back when no device source is
  /// configured.
  /// </summary>
  private async Task<KitchenPrinterCaps?> CapsAsync(string loc, KitchenPrintTarget target,
    CancellationToken ct)
  {
    var devices = _p.Devices;
    if (devices is null)
    {
      return null;
    }

    var now = _p.Now().ToUnixTimeMilliseconds();
    JsonNode? list = null;
    var cached = false;
    lock (_gate)
    {
      if (_devices.TryGetValue(loc, out var hit) && now - hit.At < CapsTtlMs)
      {
        list = hit.Devices;
        cached = true;
      }
    }

    if (!cached)
    {
      try
      {
        list = await devices(loc, ct).ConfigureAwait(false);
      }
      catch (Exception e) when (e is not OperationCanceledException)
      {
        list = null;
      }

      lock (_gate)
      {
        _devices[loc] = (now, list);
      }
    }

    return KitchenPrinterCaps.FromDevices(list, target.DeviceId, target.Role);
  }

  /// <summary>
  /// Capabilities are looked up only for documents that need them. The plan may skip rotation and
  /// may call for repeat copies. Copies 2 to Repeat print under their own op ids without a backup
  /// device, and their failures are only traced. The result is always that of the first print.
  /// </summary>
  internal async Task<(string Outcome, string? Reason)> PrintDocAsync(string? loc, KitchenDocument doc,
    string opId, KitchenPrintTarget target, CancellationToken ct)
  {
    if (loc is null || !KitchenPrintJobs.NeedsCaps(doc))
    {
      return await PrintOneAsync(loc, doc, opId, target, ct).ConfigureAwait(false);
    }

    var caps = await CapsAsync(loc, target, ct).ConfigureAwait(false);
    var plan = KitchenPrintJobs.Plan(doc, caps);
    if (plan.RotateSkipped)
    {
      Trace?.Invoke($"{opId}: rotate skipped — printer has no print.rotate");
    }

    if (plan.Doc.Copies > 1)
    {
      Trace?.Invoke($"{opId}: copies={plan.Doc.Copies} in one job");
    }

    var first = await PrintOneAsync(loc, plan.Doc, opId, target, ct).ConfigureAwait(false);
    if (first.Outcome == "failed")
    {
      return first;
    }

    for (var n = 2; n <= plan.Repeat; n++)
    {
      var copy = await PrintOneAsync(loc, plan.Doc, KitchenPrintJobs.CopyOpId(opId, n),
        target with { BackupDeviceId = null }, ct).ConfigureAwait(false);
      if (copy.Outcome == "failed")
      {
        Trace?.Invoke($"{opId}: copy {n} failed ({copy.Reason ?? "unknown"})");
      }
    }

    return first;
  }

  /// <summary>
  /// Экспо-листок по текущему снимку заказа. null — печатать нечего.
  /// </summary>
  internal async Task<(string Outcome, string? Reason)?> ExpoAsync(string domain, string orderId,
    string? loc, CancellationToken ct)
  {
    var canon = LocalCanonOf(domain, orderId);
    if (canon is null)
    {
      try
      {
        canon = await _p.Canon(domain, orderId, ct).ConfigureAwait(false);
      }
      catch (Exception e) when (e is not OperationCanceledException)
      {
        canon = null;
      }
    }

    if (canon is null)
    {
      return ("failed", "no order");
    }

    var order = PosKitchenOrder.Compose(canon, []);
    var locale = _p.Locale();
    var lines = PosKitchenPrintPlan.LinesOf(order, MenuOf(loc), locale);
    var settings = await SettingsAsync(ct).ConfigureAwait(false);
    var common = PosKitchenPrintPlan.Common(order, orderId, _p.Labels(), locale);
    var expo = PosKitchenPrintPlan.Expo(settings, loc, lines, common,
      _p.Now().ToLocalTime().DateTime, PaperFor(loc)("kitchen.expo"));
    if (expo is null)
    {
      return null;
    }

    var doc = KitchenDocs.BuildExpo(expo);
    // Expo slips are not claimed, so each one gets a fresh op id of "kitchen.expo:" plus 12 hex
    // characters.
    return await PrintDocAsync(loc, doc, "kitchen.expo:" + Guid.NewGuid().ToString("N")[..12],
      new KitchenPrintTarget("kitchen_printer", null, null), ct).ConfigureAwait(false);
  }

  internal Task<(string Outcome, string? Reason)> PrintKitchenDocAsync(string? loc, KitchenDocument doc,
    CancellationToken ct) =>
    PrintDocAsync(loc, doc, (doc.Kind ?? "kitchen") + ":" + Guid.NewGuid().ToString("N")[..12],
      new KitchenPrintTarget("kitchen_printer", null, null), ct);

  internal KitchenPaperSettings PaperOf(string kind, string? loc) => PaperFor(loc)(kind);

  /// <summary>
  /// Одно задание: сначала мост по LAN, затем — через relay облака.
  /// </summary>
  private async Task<(string Outcome, string? Reason)> PrintOneAsync(string? loc, KitchenDocument doc,
    string opId, KitchenPrintTarget target, CancellationToken ct)
  {
    if (loc is null)
    {
      return ("failed", "no location");
    }

    var body = PosKitchenPrintPlan.PrintBody(doc, opId, target.Role, target.DeviceId);
    LanPrintOutcome? lan;
    try
    {
      lan = await _p.LocalPrint(loc, body, ct).ConfigureAwait(false);
    }
    catch (Exception ex) when (ex is not OperationCanceledException)
    {
      lan = new LanPrintOutcome.Unreachable(ex.GetType().Name);
    }

    var local = PosKitchenPrintPlan.FromLan(lan);
    if (local is { } done
      && (lan is not LanPrintOutcome.NoPrinter || string.IsNullOrEmpty(target.DeviceId)))
    {
      // A job only queued at the bridge, with a backup device set, gets a background watch that
      // can move it to the backup printer.
      if (done.Item1 == "queued" && !string.IsNullOrEmpty(target.BackupDeviceId))
      {
        _ = WatchAndFailover(loc, doc, opId, target);
      }

      return done;
    }

    var relay = _p.Relay;
    // Without a relay, a known LAN result is still returned. Otherwise a null LAN outcome means no
    // bridge, and any other outcome is reported as an unreachable bridge.
    if (relay is null || !_p.RelayConnected())
    {
      if (local is { } known)
      {
        return known;
      }

      if (lan is null)
      {
        return ("failed", NoBridge);
      }

      Trace?.Invoke(opId + ": bridge unreachable (" + ((LanPrintOutcome.Unreachable)lan).Reason + ")");
      return ("failed", Unreachable);
    }

    string? bridge = null;
    if (!string.IsNullOrEmpty(target.DeviceId) && _p.BridgeOfDevice is { } bridgeOf)
    {
      try
      {
        bridge = await bridgeOf(loc, target.DeviceId, ct).ConfigureAwait(false);
      }
      catch (Exception e) when (e is not OperationCanceledException)
      {
        bridge = null;
      }
    }

    try
    {
      return PosKitchenPrintPlan.FromRelay(await relay(loc, bridge, body, ct).ConfigureAwait(false));
    }
    catch (HardwareCommandException ex)
    {
      return ("failed", ex.Message);
    }
  }

  /// <summary>Задание застряло в очереди моста: снять его и напечатать на запасном принтере.</summary>
  private async Task WatchAndFailover(string loc, KitchenDocument doc,
    string opId, KitchenPrintTarget target)
  {
    try
    {
      var jobs = _p.PendingJobs;
      var cancel = _p.CancelJob;
      if (jobs is null || cancel is null)
      {
        return;
      }

      await _p.Delay(_p.FailoverCheckMs, _life.Token).ConfigureAwait(false);
      var pending = (await jobs(loc, _life.Token).ConfigureAwait(false))
        .FirstOrDefault(j => j.Item1 == opId);
      if (pending.Item1 is null || pending.Item2 < FailoverMinAttempts)
      {
        return;
      }

      if (await cancel(loc, opId, _life.Token).ConfigureAwait(false))
      {
        return;
      }

      var backup = PosKitchenPrintPlan.PrintBody(doc, opId + ":bk",
        target.Role, target.BackupDeviceId);
      var repeat = PosKitchenPrintPlan.FromLan(await _p.LocalPrint(loc, backup, _life.Token).ConfigureAwait(false));
      Problem?.Invoke("failover", "backup=" + (repeat?.Item1 ?? "unreachable"));
    }
    catch (OperationCanceledException)
    {
    }
    catch (Exception ex)
    {
      Problem?.Invoke("failover", ex.GetType().Name);
    }
  }

  /// <summary>
  /// Drives the KitchenPrintRun state machine until it reaches Done. Submit failures become false,
  /// read-back failures become null, and print failures become "failed", so the run itself decides
  /// what happens next.
  /// </summary>
  private async Task<string> RunFlowAsync(KitchenPrintRun run,
    IKitchenPrintIo io, string orderId, string domain, string? loc,
    string stationId, CancellationToken ct)
  {
    KitchenPrintClaimOp? claim = null;
    var step = run.Start();
    for (;;)
    {
      switch (step)
      {
        case KitchenPrintStep.Done done:
          return done.Outcome;
        case KitchenPrintStep.Submit s:
          claim = s.Op;
          bool submitted;
          try
          {
            submitted = await io.SubmitAsync(s.Op, ct).ConfigureAwait(false);
          }
          catch (Exception e) when (e is not OperationCanceledException)
          {
            submitted = false;
          }

          step = run.OnSubmitted(submitted);
          break;
        case KitchenPrintStep.Poll poll:
          // While offline the poll delay is skipped. ReadBackAsync then returns null at once, so
          // the run can move on without waiting.
          if (_p.CloudOnline())
          {
            await io.DelayAsync(poll.DelayMs, ct).ConfigureAwait(false);
          }

          JsonNode? read;
          try
          {
            read = await io.ReadBackAsync(ct).ConfigureAwait(false);
          }
          catch (Exception e) when (e is not OperationCanceledException)
          {
            read = null;
          }

          step = run.OnReadBack(read);
          break;
        case KitchenPrintStep.Print pr:
          // Партия, заявленная этим экраном, до бумаги лежит в очереди повтора
          PosKitchenRetry? entry = null;
          // Only a batch this screen claimed itself goes to the outbox. A print of another
          // screen's claim is not retried here.
          if (claim is not null && claim.OpId == pr.OpId)
          {
            entry = Enlist(orderId, domain, loc, stationId, pr.OpId, pr.Batch);
          }

          string outcome;
          try
          {
            outcome = await io.PrintAsync(pr.Doc, pr.OpId, pr.Target, ct).ConfigureAwait(false);
          }
          catch (Exception e) when (e is not OperationCanceledException)
          {
            outcome = "failed";
          }

          if (entry is not null)
          {
            if (outcome != "failed")
            {
              Delist(entry.OpId);
            }
            else
            {
              Postpone(entry, "print");
            }
          }

          step = run.OnPrinted(outcome);
          break;
        default:
          // An unknown step type means the run and this loop disagree, so the loop stops with an
          // error.
          throw new InvalidOperationException($"незнакомый шаг {step}");
      }
    }
  }

  /// <summary>
  /// A new outbox entry starts with zero attempts, FirstAt set to now and its first retry one
  /// RetryDelayMs step away. The outbox file is rewritten at once.
  /// </summary>
  private PosKitchenRetry Enlist(string orderId, string domain, string? loc,
    string stationId, string opId, KitchenPendingBatch batch)
  {
    var now = _p.Now().ToUnixTimeMilliseconds();
    PosKitchenRetry entry;
    lock (_gate)
    {
      entry = new PosKitchenRetry(
        orderId, domain, loc, stationId, opId, batch.BatchNo,
        PosKitchenPrintFiles.BaseOf(batch),
        PosKitchenPrintFiles.LinesOf(batch.Next),
        0, now, now + PosKitchenPrintFiles.RetryDelayMs(1, _p.RetryMs));
      _outbox[opId] = entry;
    }

    SaveOutbox();
    return entry;
  }

  private void Delist(string opId)
  {
    lock (_gate)
    {
      if (!_outbox.Remove(opId))
      {
        return;
      }
    }
    SaveOutbox();
  }

  /// <summary>
  /// Example: if RetryDelayMs gives 8000, now is 100000, FirstAt is 50000 and the deadline is
  /// 30000, next is min(108000, 80000) = 80000. It is then raised to 100000, so the entry is due at
  /// once. An entry already delisted is left alone.
  /// </summary>
  private void Postpone(PosKitchenRetry e, string why)
  {
    var now = _p.Now().ToUnixTimeMilliseconds();
    var attempts = e.Attempts + 1;
    var next = Math.Min(now + PosKitchenPrintFiles.RetryDelayMs(attempts, _p.RetryMs),
      e.FirstAt + _p.RetryDeadlineMs);
    lock (_gate)
    {
      if (!_outbox.ContainsKey(e.OpId))
      {
        return;
      }

      _outbox[e.OpId] = e with { Attempts = attempts, NextAt = Math.Max(next, now) };
    }

    SaveOutbox();
    Trace?.Invoke($"retry {e.OpId}: {why} failed, attempt {attempts}, next in {Math.Max(0, next - now) / 1000} s");
  }

  /// <summary>
  /// Removes the entry and reports it as failed through Printed, Notice and Problem, with the
  /// station's display name.
  /// </summary>
  private void GiveUp(PosKitchenRetry e, string code)
  {
    lock (_gate)
    {
      _outbox.Remove(e.OpId);
    }

    SaveOutbox();
    var name = StationNameOf(e.StationId);
    Trace?.Invoke($"retry {e.OpId}: given up ({code}) after {e.Attempts} attempts");
    Printed?.Invoke(new PosKitchenPrinted(e.OrderId, e.StationId, "failed", code, e.OpId));
    Notice?.Invoke(FailedText(name));
    Problem?.Invoke("retry", $"station={e.StationId} code={code} attempts={e.Attempts}");
  }

  /// <summary>
  /// The receipt station is named from the changes labels. Other stations are looked up in the
  /// cached settings, and the id itself is returned if no name is found or parsing fails.
  /// </summary>
  private string StationNameOf(string stationId)
  {
    if (stationId == "pos-receipt")
    {
      try
      {
        var (station, _) = _p.ChangesLabels();
        return station;
      }
      catch (Exception) { return stationId; }
    }

    string settings;
    lock (_gate)
    {
      settings = _settings.Json;
    }

    try
    {
      var name = KitchenStations.ParseSettings(settings).Stations
        .FirstOrDefault(s => s.Id == stationId)?.Name;
      return name is { Length: > 0 } ? name : stationId;
    }
    catch (Exception) { return stationId; }
  }

  private void Kick()
  {
    lock (_gate)
    {
      _kickForce = true;
      _kick.TrySetResult();
    }
  }

  /// <summary>
  /// Wakes on each RetryTickMs tick, at least 10 ms, or when kicked. The first round and rounds
  /// after a kick force every outbox entry due. When the relay comes back online, all recoveries
  /// are made due and everything is forced.
  /// </summary>
  private async Task PumpAsync()
  {
    var ct = _lifeToken;
    var connected = SafeConnected();
    var first = true;
    while (!ct.IsCancellationRequested)
    {
      try
      {
        Task kick;
        lock (_gate)
        {
          kick = _kick.Task;
        }
        await Task.WhenAny(
          _p.Delay(Math.Max(10, _p.RetryTickMs), ct),
          kick).ConfigureAwait(false);
        if (ct.IsCancellationRequested)
        {
          break;
        }

        var force = false;
        lock (_gate)
        {
          force = _kickForce || first;
          _kickForce = false;
          // A fired kick source is replaced, so the next wait blocks again until a new Kick.
          if (_kick.Task.IsCompleted)
          {
            _kick = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
          }
        }

        first = false;
        // Мост снова на связи: повторить всё сразу
        var now = SafeConnected();
        if (now && !connected)
        {
          force = true;
          lock (_gate)
          {
            foreach (var key in _recover.Keys.ToList())
            {
              _recover[key] = 0;
            }
          }

          Trace?.Invoke("relay connected — retry kitchen print");
        }

        connected = now;
        await RunDueAsync(force, ct).ConfigureAwait(false);
      }
      catch (OperationCanceledException)
      {
        break;
      }
      catch (Exception ex) when (ex is not OutOfMemoryException)
      {
        // Errors are reported without stopping the loop; only cancellation ends it.
        Problem?.Invoke("retry", ex.GetType().Name);
      }
    }
  }

  /// <summary>
  /// A failing connection check counts as disconnected.
  /// </summary>
  private bool SafeConnected()
  {
    try
    {
      return _p.RelayConnected();
    }
    catch (Exception)
    {
      return false;
    }
  }

  /// <summary>Повторить недоставленную печать сейчас.</summary>
  public Task RetryNowAsync()
  {
    lock (_gate)
    {
      foreach (var key in _recover.Keys.ToList())
      {
        _recover[key] = 0;
      }
    }

    return RunDueAsync(true, _lifeToken);
  }

  /// <summary>
  /// Picks the due outbox entries and recoveries, leaving out orders with a live draft and anything
  /// already in _retrying, and marks them in-flight under the lock. Each one then runs in its
  /// order's chain, and the marks are cleared in finally blocks.
  /// </summary>
  private async Task RunDueAsync(bool force, CancellationToken ct)
  {
    var now = _p.Now().ToUnixTimeMilliseconds();
    List<PosKitchenRetry> due;
    List<string> recover;
    lock (_gate)
    {
      due = _outbox.Values
        .Where(e => (force || e.NextAt <= now) && !_retrying.Contains(e.OpId))
        .ToList();
      foreach (var e in due)
      {
        _retrying.Add(e.OpId);
      }

      recover = _recover.Where(kv => kv.Value <= now
        && !_pending.ContainsKey(kv.Key)
        && !_retrying.Contains("recover:" + kv.Key)).Select(kv => kv.Key).ToList();
      foreach (var key in recover)
      {
        _retrying.Add("recover:" + key);
      }
    }

    // Повторы одного заказа идут в его цепочке, разные заказы — параллельно
    var tasks = new List<Task>();
    foreach (var e in due)
    {
      tasks.Add(Serialized(e.OrderId, async () =>
      {
        try
        {
          await RetryOneAsync(e.OpId, ct).ConfigureAwait(false);
        }
        finally
        {
          lock (_gate)
          {
            _retrying.Remove(e.OpId);
          }
        }
      }));
    }

    foreach (var orderId in recover)
    {
      tasks.Add(Serialized(orderId, async () =>
      {
        try
        {
          await RecoverOneAsync(orderId, ct).ConfigureAwait(false);
        }
        finally
        {
          lock (_gate)
          {
            _retrying.Remove("recover:" + orderId);
          }
        }
      }));
    }

    if (tasks.Count == 0)
    {
      return;
    }

    try
    {
      await Task.WhenAll(tasks).ConfigureAwait(false);
    }
    catch (OperationCanceledException)
    {
      throw;
    }
    catch (Exception ex) when (ex is not OutOfMemoryException)
    {
      Problem?.Invoke("retry", ex.GetType().Name);
    }
  }

  /// <summary>Восстановить печать заказа, сохранённого на диске, по канону из облака.</summary>
  private async Task RecoverOneAsync(string orderId, CancellationToken ct)
  {
    PosKitchenPendingOrder? waiting;
    lock (_gate)
    {
      if (!_waiting.TryGetValue(orderId, out waiting) || _pending.ContainsKey(orderId))
      {
        _recover.Remove(orderId);
        return;
      }
    }

    if (await FlushAsync(orderId, new Pending
    {
      Domain = waiting.Domain,
      LocationId = waiting.LocationId,
      Recovered = true,
    }, ct).ConfigureAwait(false))
    {
      lock (_gate)
      {
        _recover.Remove(orderId);
      }

      Forget(orderId);
    }
    else
    {
      lock (_gate)
      {
        _recover[orderId] = _p.Now().ToUnixTimeMilliseconds() + PosKitchenPrintFiles.RetryDelayMs(1, _p.RetryMs);
      }
    }
  }

  /// <summary>
  /// Rebuilds one undelivered batch from the cloud canon and prints it again. Past RetryDeadlineMs
  /// plus CapsTtlMs it gives up, and a missing canon postpones it or expires it through Fail.
  /// </summary>
  private async Task RetryOneAsync(string opId, CancellationToken ct)
  {
    PosKitchenRetry? e;
    lock (_gate)
    {
      if (!_outbox.TryGetValue(opId, out e))
      {
        return;
      }
    }

    var nowMs = _p.Now().ToUnixTimeMilliseconds();
    if (nowMs - e.FirstAt > _p.RetryDeadlineMs + CapsTtlMs)
    {
      GiveUp(e, "expired");
      return;
    }

    JsonObject? canon;
    try
    {
      canon = await _p.Canon(e.Domain, e.OrderId, ct).ConfigureAwait(false);
    }
    catch (Exception ex) when (ex is not OperationCanceledException)
    {
      canon = null;
    }

    if (canon is null)
    {
      Fail(e, "canon");
      return;
    }

    var prints = canon["kitchenPrints"];
    // The expected prior batch is BatchNo - 1. A "theirs" verdict means another screen took this
    // batch number, so the entry is dropped and the whole order is flushed again from the canon.
    var verdict = KitchenLedger.ClaimVerdict(prints, e.StationId, e.OpId,
      e.BatchNo - 1, _p.DeviceId);
    if (verdict == "theirs")
    {
      // Партию забрал другой экран: перепечатать заказ заново по канону
      Delist(e.OpId);
      Trace?.Invoke($"retry {e.OpId}: claim {verdict} — order pass");
      await FlushAsync(e.OrderId, new Pending
      {
        Domain = e.Domain, LocationId = e.LocationId, Recovered = true,
      }, ct).ConfigureAwait(false);
      return;
    }

    var loc = e.LocationId ?? (canon["locationId"] is JsonValue lv
      && lv.TryGetValue<string>(out var l) && l.Length > 0 ? l : null);
    var settings = await SettingsAsync(ct).ConfigureAwait(false);
    var order = PosKitchenOrder.Compose(canon, []);
    var locale = _p.Locale();
    var menu = MenuOf(loc);
    var lines = PosKitchenPrintPlan.LinesOf(order, menu, locale);
    var labels = _p.Labels();
    var (stName, changesOrder) = _p.ChangesLabels();
    var ticketCommon = PosKitchenPrintPlan.Common(order, e.OrderId, labels, locale)
      with { Labels = labels with { ChangesOrder = changesOrder } };
    var now = _p.Now();
    PosKitchenJob? job;
    // The receipt station is rebuilt by hand with a changes headline and order-copy paper. Other
    // stations are taken from a fresh stations plan by id, and a station that no longer exists
    // gives up with "no-station".
    if (e.StationId == "pos-receipt")
    {
      KitchenPrintTarget target;
      var resolve = _p.ReceiptTarget;
      if (resolve is not null && loc is not null)
      {
        target = await resolve(loc, ct).ConfigureAwait(false);
      }
      else
      {
        target = new KitchenPrintTarget("receipt_printer", null, null);
      }

      job = new PosKitchenJob("pos-receipt", stName, lines,
        ticketCommon with
        {
          StationName = stName,
          Headline = "changes",
          Paper = PaperFor(loc)("kitchen.order-copy"),
        }, target);
    }
    else
    {
      job = PosKitchenPrintPlan.Jobs(settings, loc, lines, ticketCommon,
        "stations", new KitchenPrintTarget("receipt_printer", null, null), stName,
        now.ToLocalTime().DateTime, nowMs, PaperFor(loc))
        .FirstOrDefault(j => j.StationId == e.StationId);
    }

    if (job is null)
    {
      GiveUp(e, "no-station");
      return;
    }

    var names = NamesFor(e, job.Lines, prints);
    // Rebuilds the batch from the saved base and the current lines. A null result means nothing is
    // left to print, so the entry is simply dropped.
    var batch = PosKitchenPrintFiles.Rebuild(e, job.Lines, names, nowMs);
    if (batch is null)
    {
      Delist(e.OpId);
      Trace?.Invoke($"retry {e.OpId}: nothing to print");
      return;
    }

    if (KitchenLedger.OpId(e.OrderId, batch.BatchId, e.StationId) != e.OpId)
    {
      Trace?.Invoke("retry " + e.OpId + ": rebuilt batch differs (line without name) — printing what is known");
    }

    var doc = KitchenTicket.Build(job.Ticket with
    {
      Lines = batch.Lines,
      Voids = batch.Voids,
      BatchNo = e.BatchNo,
    });
    var (outcome, reason) = await PrintDocAsync(loc, doc, e.OpId, job.Target, ct).ConfigureAwait(false);
    if (outcome == "failed")
    {
      Fail(e, "print");
      return;
    }

    // A successful reprint updates the ledger only if its N is still below this batch number.
    lock (_gate)
    {
      if ((_ledger.Get(e.OrderId, e.StationId)?.N ?? 0) < e.BatchNo)
      {
        _ledger.Set(e.OrderId, e.StationId,
          new KitchenLedgerEntry(nowMs, PosKitchenPrintFiles.NextLedger(e, names), e.BatchNo));
      }
    }

    SaveLedger();
    Delist(e.OpId);
    Trace?.Invoke($"retry {e.OpId}: {outcome} after {e.Attempts} failed attempts");
    Report(e.OrderId, job, outcome, reason, e.OpId);
    // Only an unknown verdict, with no claim in the cloud, needs the claim written now. A "mine"
    // verdict is already recorded.
    if (verdict == "unknown")
    {
      await RecordAsync(e.OrderId, e.Domain, loc,
        [new PosKitchenPaperSent(e.StationId, e.OpId, batch, outcome)], ct).ConfigureAwait(false);
    }
  }

  /// <summary>
  /// Past the deadline the entry gives up with one more attempt counted. Before it, the entry is
  /// postponed.
  /// </summary>
  private void Fail(PosKitchenRetry e, string why)
  {
    if (_p.Now().ToUnixTimeMilliseconds() - e.FirstAt >= _p.RetryDeadlineMs)
    {
      GiveUp(e with { Attempts = e.Attempts + 1 }, "expired");
      return;
    }

    Postpone(e, why);
  }

  /// <summary>Имена строк — из канона, затем из своего журнала, затем из строк станции.</summary>
  private Dictionary<string, string> NamesFor(PosKitchenRetry e,
    IReadOnlyList<KitchenTicketLine> stationLines,
    JsonNode? prints)
  {
    Dictionary<string, string> names = new(StringComparer.Ordinal);
    var entry = KitchenLedger.CanonEntry(prints, e.StationId);
    if (entry is not null)
    {
      foreach (JsonObject o in entry.L)
      {
        if (o["id"] is JsonValue id && id.TryGetValue<string>(out var lid)
          && o["nm"] is JsonValue nm && nm.TryGetValue<string>(out var name) && name.Length > 0)
        {
          names[lid] = name;
        }
      }
    }

    lock (_gate)
    {
      if (_ledger.Get(e.OrderId, e.StationId) is { } entry2)
      {
        foreach (var (lid, line) in entry2.L)
        {
          if (line.Nm.Length > 0)
          {
            names[lid] = line.Nm;
          }
        }
      }
    }

    foreach (var l in stationLines)
    {
      if (!string.IsNullOrEmpty(l.LineId) && l.Name.Length > 0)
      {
        names[l.LineId] = l.Name;
      }
    }

    return names;
  }

  /// <summary>
  /// Skips the write when the stored entry already has the same location and domain. A null
  /// location keeps the previously known one.
  /// </summary>
  private void Remember(string orderId, string? domain, string? loc)
  {
    lock (_gate)
    {
      if (_waiting.TryGetValue(orderId, out var prev) && prev.LocationId == loc && prev.Domain == domain)
      {
        return;
      }

      _waiting[orderId] = new PosKitchenPendingOrder(orderId, domain, loc ?? prev?.LocationId,
        _p.Now().ToUnixTimeMilliseconds());
    }

    SavePending();
  }

  /// <summary>
  /// Keeps the entry while a draft or a recovery for the order is still pending. The file is
  /// rewritten only when something was removed.
  /// </summary>
  private void Forget(string orderId)
  {
    lock (_gate)
    {
      if (_pending.ContainsKey(orderId) || _recover.ContainsKey(orderId))
      {
        return;
      }

      if (!_waiting.Remove(orderId))
      {
        return;
      }
    }

    SavePending();
  }

  private void SaveOutbox()
  {
    if (_outboxPath is null)
    {
      return;
    }

    lock (_fileGate)
    {
      List<PosKitchenRetry> items;
      lock (_gate)
      {
        items = [.. _outbox.Values];
      }

      // The whole outbox is rewritten from a snapshot. Write failures are reported, not thrown.
      var error = PosKitchenPrintFiles.Write(_outboxPath,
        PosKitchenPrintFiles.OutboxJson(items), items.Count == 0);
      if (error is not null)
      {
        Problem?.Invoke("outbox", error);
      }
    }
  }

  private void SavePending()
  {
    if (_pendingPath is null)
    {
      return;
    }

    lock (_fileGate)
    {
      List<PosKitchenPendingOrder> items;
      lock (_gate)
      {
        items = [.. _waiting.Values];
      }

      var error = PosKitchenPrintFiles.Write(_pendingPath,
        PosKitchenPrintFiles.PendingJson(items), items.Count == 0);
      if (error is not null)
      {
        Problem?.Invoke("pending", error);
      }
    }
  }

  /// <summary>
  /// A missing or unreadable ledger file gives an empty ledger. Errors other than IO and access
  /// errors still propagate.
  /// </summary>
  private KitchenPrintLedger LoadLedger()
  {
    try
    {
      if (_p.LedgerPath is { } path && File.Exists(path))
      {
        var json = File.ReadAllText(path);
        return KitchenPrintLedger.FromJson(json, _p.Now().ToUnixTimeMilliseconds());
      }
    }
    catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
    {
    }

    return new KitchenPrintLedger();
  }

  private void SaveLedger()
  {
    var path = _p.LedgerPath;
    if (path is null)
    {
      return;
    }

    string json;
    lock (_gate)
    {
      json = _ledger.ToJson();
    }

    try
    {
      // Writes to a .tmp file and moves it over the ledger with overwrite, so a crash mid-write
      // leaves the old file intact.
      Directory.CreateDirectory(Path.GetDirectoryName(path)!);
      var tmp = path + ".tmp";
      File.WriteAllText(tmp, json);
      File.Move(tmp, path, true);
    }
    catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
    {
      Problem?.Invoke("ledger", ex.GetType().Name);
    }
  }

  /// <summary>
  /// Cancels background work, then completes the kick so a pump waiting on it wakes and sees the
  /// cancellation.
  /// </summary>
  public void Dispose()
  {
    if (Interlocked.Exchange(ref _disposed, 1) != 0)
    {
      return;
    }

    _life.Cancel();
    lock (_gate)
    {
      _kick.TrySetResult();
    }
    _life.Dispose();
  }

  /// <summary>
  /// Draft of one order's print. Version grows with each signal, Sent holds the non-reprint
  /// signals, and Domain plus LocationId locate the order.
  /// </summary>
  private sealed class Pending
  {
    public required string Domain { get; set; }
    public required string? LocationId { get; set; }
    public long Version { get; set; }
    public bool Reprint { get; set; }
    public bool AskHeld { get; set; }
    /// <summary>Печать восстановлена с диска, а не вызвана сигналом.</summary>
    public bool Recovered { get; set; }
    public KitchenReprint? ReprintOf { get; set; }
    public List<SignalCommand> Sent { get; } = [];
    /// <summary>Отметка времени первого сигнала.</summary>
    public long FirstTicks { get; } = Stopwatch.GetTimestamp();
  }

  /// <summary>
  /// Connects KitchenPrintRun to this class's cloud and print ports for one order and location.
  /// LastReason and LastOpId keep the last print so PrintStationAsync can report it.
  /// </summary>
  private sealed class Io : IKitchenPrintIo
  {
    private readonly PosKitchenPrint _host;
    private readonly string _domain;
    private readonly string _orderId;
    private readonly string? _loc;
    public string? LastReason;
    public string? LastOpId;

    public Io(PosKitchenPrint host, string domain, string orderId, string? loc)
    {
      _host = host;
      _domain = domain;
      _orderId = orderId;
      _loc = loc;
    }

    public Task<bool> SubmitAsync(KitchenPrintClaimOp op, CancellationToken ct)
    {
      if (!_host._p.CloudOnline())
      {
        return Task.FromResult(false);
      }

      return _host._p.Claim(_domain, _orderId,
        new JsonObject { ["kitchenPrintOp"] = op.ToJson(true) }, ct);
    }

    /// <summary>
    /// Returns null when offline or when the canon cannot be read, so the run can tell "unknown"
    /// apart from "no prints yet", which is an empty object.
    /// </summary>
    public async Task<JsonNode?> ReadBackAsync(CancellationToken ct)
    {
      JsonObject? canon = null;
      var online = _host._p.CloudOnline();
      if (online)
      {
        canon = await _host._p.Canon(_domain, _orderId, ct).ConfigureAwait(false);
        online = canon is not null;
      }

      return online
        ? canon!["kitchenPrints"]?.DeepClone() ?? new JsonObject()
        : null;
    }

    public async Task<string> PrintAsync(KitchenDocument doc, string opId,
      KitchenPrintTarget target, CancellationToken ct)
    {
      LastOpId = opId;
      var (outcome, reason) = await _host.PrintDocAsync(_loc, doc, opId, target, ct).ConfigureAwait(false);
      LastReason = reason;
      return outcome;
    }

    public Task DelayAsync(int ms, CancellationToken ct) => _host._p.Delay(ms, ct);
  }
}
