namespace DravaTra.App.Ui;

using System.Diagnostics;
using Garvora.Core.Resources;
using DravaTra.App.Ui.Resources;

/// <summary>
/// Bounded, demand-driven decoded-photo cache. It is a two-lane scheduler,
/// and the ordering is internal: a visible photo is <i>deferred by</i>, never
/// <i>contradicted with</i>, the background warm-up behind it; a warm decode
/// yields to a visible one and only ever fills <i>spare</i> headroom.
/// <para>
/// Thumbnails are the full product catalogue, so both the queue and this
/// cache are bounded and the warm-up is the lower-priority lane.
/// </para>
/// <para>
/// The decoded byte ledger lives in Core as
/// <see cref="DecodedBudgetLedger"/>: a decoded image may be handed over from
/// warm to pinned, and every reservation is either committed or cancelled.
/// </para>
/// </summary>
internal sealed class MenuPhotoLoader<T> where T : class
{
    /// <summary>
    /// How many decodes run at once by default: half the cores, between one
    /// and three.
    /// </summary>
    public static int DefaultParallel => Math.Clamp(Environment.ProcessorCount / 2, 1, 3);

    internal sealed class Demand
    {
        private readonly MenuPhotoLoader<T> _owner;
        internal Demand(MenuPhotoLoader<T> owner, string url,
            Action<T> onReady, long screen)
        {
            _owner = owner;
            Url = url;
            OnReady = onReady;
            Screen = screen;
        }
        internal Action<T> OnReady { get; }
        internal string Url { get; }
        internal long Screen { get; }
        public bool Cancelled { get; internal set; }

        public void Cancel()
        {
            // Rechecked under the gate in the owner's Cancel.
            if (Cancelled) return;
            _owner.Cancel(this);
        }
    }

    private readonly object _gate = new();
    private readonly Dictionary<string, T> _decoded = new(StringComparer.Ordinal);
    private readonly Dictionary<string, Pending> _pending = new(StringComparer.Ordinal);
    private readonly Dictionary<string, int> _revisions = new(StringComparer.Ordinal);
    private readonly LinkedList<Pending> _visibleQ = new();
    private readonly LinkedList<Pending> _warmQ = new();
    private readonly Func<string, string?> _cached;
    private readonly Func<string, Task<string?>> _fetch;
    private readonly Func<string, T> _decode;
    private readonly Action<IReadOnlyList<string>> _prefetch;
    private readonly Action<Action> _post;
    private readonly int _maxDecoded;
    private readonly int _warmMax;
    private readonly int _warmLanes;
    private readonly Func<string, PhotoDecodePlan, T>? _planDecode;
    private readonly Func<string, (int Width, int Height)?>? _probe;
    private readonly Func<T, long>? _bytesOf;
    /// <summary>The decode's <i>requested</i> width — the one knob that fixes
    /// every resident byte's size at once.</summary>
    private readonly int _decodeWidth;
    private readonly DecodedBudgetLedger _ledger;
    private MenuPhotoLimits _limits;
    private string[]? _lastMenu;
    private long _warmDenied;
    private long _overCap;
    private long _maxPlannedPixels;
    private long _screenGen = 1;
    private int _parallel;
    private int _running;
    private int _runningWarm;
    private int _peakRunning;
    private int _warmGen;
    private int _menuGen;
    private int _ramShown;
    private int _deferredShown;
    private long _decodeStarts;
    private long _skipped;
    private long _staleDropped;
    private readonly object _laneGate = new();
    private Task _lane = Task.CompletedTask;
    private enum Lane { Visible, Warm }

    private enum PendingState { Fetching, Queued, Running, Done }

    private sealed class Pending
    {
        public readonly List<Demand> Waiters = new();
        public string Url { get; }
        public PendingState State = PendingState.Fetching;
        public Lane Lane;
        public LinkedListNode<Pending>? Node;
        public string? Path;
        public int WarmGen;
        public int Revision;
        public bool RanAsWarm;
        public (int Width, int Height)? Source;
        public PhotoDecodePlan Plan;
        public DecodeReservation? Reservation;
        public Pending(string url) => Url = url;
    }

    /// <param name="cached">Returns the local path of an already-cached photo
    /// without a fetch, or null when there is none.</param>
    public MenuPhotoLoader(
        Func<string, string?> cached,
        Func<string, Task<string?>> fetch,
        Func<string, T> decode,
        Action<IReadOnlyList<string>> prefetch,
        Action<Action> post,
        int maxDecoded, int warmMax, int warmLanes, int? parallel = null,
        Func<string, PhotoDecodePlan, T>? planDecode = null,
        Func<string, (int Width, int Height)?>? probe = null,
        Func<T, long>? bytesOf = null,
        int decodeWidth = 360)
    {
        _cached = cached;
        _fetch = fetch;
        _decode = decode;
        _prefetch = prefetch;
        _post = post;
        // At least one decoded photo and one warm lane; a warmMax of zero starts no warm work.
        _maxDecoded = Math.Max(1, maxDecoded);
        _warmMax = Math.Max(0, warmMax);
        _warmLanes = Math.Max(1, warmLanes);
        _parallel = Math.Max(1, parallel ?? DefaultParallel);
        _planDecode = planDecode;
        _probe = probe;
        _bytesOf = bytesOf;
        _decodeWidth = Math.Max(1, decodeWidth);
        // Until ApplyLimits runs the limits are legacy, and the budget gauges report null.
        _limits = MenuPhotoLimits.Legacy(_decodeWidth);
        _ledger = new DecodedBudgetLedger(_limits.DecodedBytes);
        // The gauges hold the loader only weakly, so registering them does not keep it alive; once
        // it is collected each gauge reports null.
        var self = new WeakReference<MenuPhotoLoader<T>>(this);
        Garvora.Core.SupportDiag.DiagJournal.Gauge("photo.decoded",
            () => self.TryGetTarget(out var o) ? o.DecodedCount : null);
        Garvora.Core.SupportDiag.DiagJournal.Gauge("photo.running",
            () => self.TryGetTarget(out var o) ? o.Running : null);
        Garvora.Core.SupportDiag.DiagJournal.Gauge("photo.queue",
            () => self.TryGetTarget(out var o) ? o.Queued.Visible + o.Queued.Warm : null);
        Garvora.Core.SupportDiag.DiagJournal.Gauge("photo.budgetMiB",
            () => self.TryGetTarget(out var o) && !o.Limits.IsLegacy
                ? o.Usage().BudgetBytes / 1048576.0 : null);
        Garvora.Core.SupportDiag.DiagJournal.Gauge("photo.residentMiB",
            () => self.TryGetTarget(out var o) ? o.Usage().ResidentBytes / 1048576.0 : null);
        Garvora.Core.SupportDiag.DiagJournal.Gauge("photo.pinnedMiB",
            () => self.TryGetTarget(out var o) ? o.Usage().PinnedBytes / 1048576.0 : null);
        Garvora.Core.SupportDiag.DiagJournal.Gauge("photo.inflightMiB",
            () => self.TryGetTarget(out var o) ? o.Usage().InflightBytes / 1048576.0 : null);
        Garvora.Core.SupportDiag.DiagJournal.Gauge("photo.warmBudgetMiB",
            () => self.TryGetTarget(out var o) && !o.Limits.IsLegacy
                ? o.Usage().WarmBudgetBytes / 1048576.0 : null);
        Garvora.Core.SupportDiag.DiagJournal.Gauge("photo.pixelCap",
            () => self.TryGetTarget(out var o) ? o.Usage().MaxPixels : null);
        Garvora.Core.SupportDiag.DiagJournal.Gauge("photo.parallel",
            () => self.TryGetTarget(out var o) ? o.Usage().Parallel : null);
        Garvora.Core.SupportDiag.DiagJournal.Gauge("photo.warmDenied",
            () => self.TryGetTarget(out var o) ? o.Usage().WarmDenied : null);
        Garvora.Core.SupportDiag.DiagJournal.Gauge("photo.staleDropped",
            () => self.TryGetTarget(out var o) ? o.StaleDropped : null);
    }

    public MenuPhotoUsage Usage()
    {
        lock (_gate)
        {
            var b = _ledger.Usage();
            return new MenuPhotoUsage(
                b.BudgetBytes, b.ResidentBytes, b.PinnedBytes, b.InflightBytes,
                _limits.WarmBytes, PixelCapLocked(),
                _decoded.Count, _parallel, _limits.Revision,
                _warmDenied, _overCap, _maxPlannedPixels, _warmQ.Count,
                _limits.Source);
        }
    }

    public MenuPhotoLimits Limits { get { lock (_gate) return _limits; } }

    public void ApplyLimits(MenuPhotoLimits limits)
    {
        string[]? resume = null; var gen = 0;
        lock (_gate)
        {
            var warmWasOff = _limits.WarmBytes > 0;
            _limits = limits;
            _ledger.SetBudget(limits.DecodedBytes);
            if (limits.Parallel > 0) _parallel = limits.Parallel;
            if (limits.WarmBytes <= 0)
            {
                // No warm budget: queued warm items are dropped and no stale
                // worker may repopulate queue, pending, or memory.
                _warmGen = 0;
                // Warm generation zero never matches a pending, so purging drops every item kept
                // only by warm demand.
                PurgeLocked();
            }
            else if (!warmWasOff && _lastMenu is { } lastMenu)
            {
                // Warm work was off and is now allowed: resume the last menu.
                gen = Volatile.Read(ref _menuGen);
                // Using the current menu generation lets the resumed warm-up run until a newer
                // menu arrives.
                _warmGen = gen;
                resume = lastMenu;
            }
            // Critical limits ask the ledger for all eviction candidates.
            TrimLocked(limits.Critical);
        }
        if (resume != null) Enqueue(() => StartWarm(resume, gen));
        Pump();
    }

    /// <summary>Pin one resident photo for the current view so that budget
    /// pressure cannot evict it while it is shown.</summary>
    public bool Pin(string url)
    {
        lock (_gate) return _decoded.ContainsKey(url) && _ledger.Pin(url);
    }
    public void Unpin(string url)
    {
        lock (_gate)
        {
            _ledger.Unpin(url);
            if (!_decoded.ContainsKey(url) && !_ledger.IsPinned(url)) _ledger.Remove(url);
            TrimLocked(_limits.Critical);
        }
    }

    public int RamShown => Volatile.Read(ref _ramShown);
    public int DeferredShown => Volatile.Read(ref _deferredShown);
    /// <summary>Exposed for the bounded-memory property the loader exists to
    /// guarantee, and for tests.</summary>
    public int DecodedCount { get { lock (_gate) return _decoded.Count; } }

    public int Parallel
    {
        get { lock (_gate) return _parallel; }
        // Raising the limit may let queued work start, so the setter pumps after releasing the
        // gate.
        set { lock (_gate) _parallel = Math.Max(1, value); Pump(); }
    }

    /// <summary>Live count of decodes running right now, and the high-water
    /// mark since construction — together they are the observable half of the
    /// bound <see cref="Parallel"/> promises.</summary>
    public int Running { get { lock (_gate) return _running; } }

    public int PeakRunning { get { lock (_gate) return _peakRunning; } }

    /// <summary>What is currently waiting on each lane — the other half of that
    /// bound: the whole point of the cap is degrading to <i>latency</i>, never
    /// to <i>memory</i>, so the queue has to be as observable as the pool.</summary>
    public (int Visible, int Warm) Queued
    {
        get { lock (_gate) return (_visibleQ.Count, _warmQ.Count); }
    }

    /// <summary>Executions begun — every start that reached a decode, whether
    /// or not it later published.</summary>
    public long DecodeStarts => Interlocked.Read(ref _decodeStarts);

    public long Skipped => Interlocked.Read(ref _skipped);

    /// <summary>How many results were discarded because a newer revision had
    /// been requested while they were in flight.</summary>
    public long StaleDropped => Interlocked.Read(ref _staleDropped);

    internal Action<string, string>? Trace { get; set; }

    public bool TryGet(string url, out T bmp)
    {
        lock (_gate)
        {
            if (_decoded.TryGetValue(url, out var b))
            {
                _ledger.Touch(url);
                bmp = b;
                Interlocked.Increment(ref _ramShown);
                return true;
            }
        }
        bmp = null!;
        return false;
    }

    public void BeginScreen()
    {
        // Raising the generation at once kills every screen-bound demand of the previous screen;
        // their queued work is purged on the posting callback.
        lock (_gate) _screenGen++;
        _post(Purge);
    }

    public Demand Request(string url, Action<T> onReady, bool screenBound = false)
    {
        Demand demand;
        Pending? start = null;
        lock (_gate)
        {
            // Screen zero marks a demand not bound to a screen; generations start at 1, so it
            // never ends with a screen.
            demand = new Demand(this, url, onReady, screenBound ? _screenGen : 0);
            if (_decoded.TryGetValue(url, out var ready))
            {
                _ledger.Touch(url);
                var bmp = ready;
                var rev = RevisionLocked(url);
                // Even a cache hit is delivered through the post with its revision, so an
                // Invalidate before the post runs is caught by Deliver.
                _post(() => Deliver(url, rev, bmp, new[] { demand }));
                return demand;
            }
            // Attaching to an existing pending adds a waiter rather than starting a second fetch.
            start = AttachLocked(demand);
        }
        if (start != null) Task.Run(() => FetchAsync(start));
        else Pump();
        return demand;
    }

    private Pending? AttachLocked(Demand demand)
    {
        Pending? start = null;
        if (!_pending.TryGetValue(demand.Url, out var p))
        {
            p = new Pending(demand.Url) { State = PendingState.Fetching };
            _pending[demand.Url] = p;
            start = p;
        }
        p.Waiters.Add(demand);
        if (p != null && p.State == PendingState.Queued && p.Lane == Lane.Warm)
            MoveLocked(p, Lane.Visible);
        return start;
    }

    /// <summary>Deliver to the live waiters only. If the URL was invalidated
    /// while this handoff was queued, a newer decoded bitmap is shown instead,
    /// or the waiter is attached to a fresh fetch.</summary>
    private void Deliver(string url, int revision, T bmp,
        IReadOnlyList<Demand> demands)
    {
        foreach (var demand in demands)
        {
            var shown = bmp;
            Pending? start = null;
            lock (_gate)
            {
                if (RevisionLocked(url) != revision)
                {
                    // Counted once per delivery batch, not once per waiter.
                    if (ReferenceEquals(demand, demands[0])) _staleDropped++;
                    if (!IsAliveLocked(demand)) continue;
                    if (_decoded.TryGetValue(url, out var newer)) shown = newer;
                    else { start = AttachLocked(demand); shown = null!; }
                }
                else if (!IsAliveLocked(demand)) continue;
            }
            if (start != null) Task.Run(() => FetchAsync(start));
            else if (shown == null) Pump();
            if (shown != null) demand.OnReady(shown);
        }
    }

    public void Invalidate(string url)
    {
        lock (_gate)
        {
            // Raising the revision makes every in-flight fetch, decode and queued delivery for
            // this URL stale.
            _revisions[url] = RevisionLocked(url) + 1;
            _decoded.Remove(url);
            // A pinned entry stays in the ledger until Unpin, which removes it once the URL is no
            // longer resident.
            if (!_ledger.IsPinned(url)) _ledger.Remove(url);
        }
    }

    /// <summary>The menu is the one signal that says exactly what it will want
    /// shown. Re-aim the warm lane at the new menu and, once each photo is on
    /// disk, say how many were. The count goes through the posting callback,
    /// since this runs off-thread.</summary>
    public void MenuChanged(IReadOnlyList<string> urls,
        Action<int>? onDisk = null)
    {
        var gen = Interlocked.Increment(ref _menuGen);
        var list = urls.ToArray();
        lock (_gate)
        {
            _lastMenu = list;
            // With no warm budget the generation is zero, so nothing is warm-demanded.
            _warmGen = _limits.WarmBytes > 0 ? gen : 0;
            PurgeLocked();
        }
        Enqueue(() =>
        {
            // Each check stops work for a menu once a newer one has been announced.
            if (Volatile.Read(ref _menuGen) != gen) return;
            // A fresh menu is the current visibility epoch. The prefetch is a
            // hint for future demand; stop entirely once a newer menu exists.
            _prefetch(list);
            if (Volatile.Read(ref _menuGen) != gen) return; // a newer menu won
            StartWarm(list, gen);
            if (onDisk == null || Volatile.Read(ref _menuGen) != gen) return;
            var n = 0;
            // A URL listed twice is counted twice.
            foreach (var u in list) if (_cached(u) != null) n++;
            _post(() => onDisk(n));
        });
    }

    /// <summary>Warm-lane entries, walked serially. Each discovery step takes
    /// the gate and releases it across the cache lookup; the final recheck and
    /// either joining or queueing happen in one gate hold.</summary>
    private void Enqueue(Action step)
    {
        // Steps are chained so they run one at a time in call order. A step's exception is
        // swallowed, except out-of-memory, so one failing menu does not stop later steps.
        lock (_laneGate) _lane = _lane.ContinueWith(_ =>
        {
            try { step(); }
            catch (Exception ex) when (ex is not OutOfMemoryException) { }
        }, CancellationToken.None, TaskContinuationOptions.None,
            TaskScheduler.Default);
    }

    private void StartWarm(string[] urls, int gen)
    {
        var started = 0;
        var discovered = new HashSet<string>(StringComparer.Ordinal);
        foreach (var url in urls)
        {
            if (started >= _warmMax || Volatile.Read(ref _menuGen) != gen) break;
            // Empty and repeated URLs are skipped without counting.
            if (string.IsNullOrEmpty(url) || !discovered.Add(url)) continue;
            lock (_gate)
            {
                if (_decoded.ContainsKey(url)) continue;
                if (_pending.TryGetValue(url, out var old))
                {
                    // Tagging the existing pending with this generation keeps it demanded after
                    // its visible waiters go away. It counts as one warm start.
                    old.WarmGen = gen; // join the one pending; never a second copy
                    started++;
                    continue;
                }
            }
            int rev;
            // The revision is read before the disk lookup, and Decode compares it again, so an
            // Invalidate during the lookup makes the decode restart rather than publish an old
            // image.
            lock (_gate) rev = RevisionLocked(url);
            // The warm lane never fetches: a URL with no cached path is skipped and does not count
            // toward _warmMax.
            string? path = _cached(url);
            if (path != null)
            {
                // The known source size is metadata, not a heap reference:
                // planning uses the source dimensions rather than a trial
                // decode. A null probe result keeps the checked fallback.
                var source = _probe?.Invoke(path);
                lock (_gate)
                {
                    // A newer menu or a switched-off warm budget has replaced this generation, so
                    // the rest of the list is abandoned.
                    if (_warmGen != gen) break;
                    if (_decoded.ContainsKey(url)) continue;
                    if (_pending.TryGetValue(url, out var joined))
                    {
                        joined.WarmGen = gen;
                    }
                    else
                    {
                        var p = new Pending(url) { Path = path, Source = source,
                            WarmGen = gen, Revision = rev };
                        _pending[url] = p;
                        EnqueueLocked(p, Lane.Warm);
                    }
                    started++;
                }
                Pump();
            }
        }
    }

    private async Task FetchAsync(Pending p)
    {
        while (true)
        {
            string? path;
            int revision;
            lock (_gate)
            {
                // Each attempt starts by dropping the pending if no one still wants it.
                if (!HasDemandLocked(p)) { DropLocked(p); return; }
                revision = RevisionLocked(p.Url);
            }
            (int Width, int Height)? src = null;
            try
            {
                path = await _fetch(p.Url).ConfigureAwait(false);
                // The download already held the image off-thread; its size is
                // metadata — which is what keeps the budget from having to
                // decode before it knows what a decode would cost.
                if (path != null && _probe != null) src = _probe(path);
            }
            catch (Exception ex) when (ex is not OutOfMemoryException)
            {
                path = null;
            }
            lock (_gate)
            {
                if (path == null)
                {
                    // A failed fetch under a changed revision is retried; otherwise the pending is
                    // removed and its waiters get no callback.
                    if (RevisionLocked(p.Url) != revision) { _staleDropped++; continue; }
                    RemovePendingLocked(p);
                    return;
                }
                p.Path = path;
                p.Source = src;
                p.Revision = revision;
                if (!HasDemandLocked(p)) { DropLocked(p); return; }
                // It is queued as warm only when no live waiter remains and the warm generation
                // still wants it.
                EnqueueLocked(p, HasVisibleDemandLocked(p) ? Lane.Visible : Lane.Warm);
            }
            break;
        }
        Pump();
    }

    private int RevisionLocked(string url) => _revisions.GetValueOrDefault(url);

    private void RestartLocked(Pending p)
    {
        p.State = PendingState.Fetching;
        // The caller must start FetchAsync again for this pending.
        p.Path = null; p.Source = null; p.RanAsWarm = false; _staleDropped++;
    }

    private void Pump()
    {
        List<Pending>? started = null;
        lock (_gate)
        {
            // Visible items always go first. A warm item is taken only when the visible queue is
            // empty and fewer than min(warmLanes, parallel) warm decodes run; with parallel 3 and
            // warmLanes 1, two slots stay for visible work.
            while (_running < _parallel)
            {
                var p = TakeLocked(_visibleQ);
                var warm = false;
                if (p == null && _runningWarm < Math.Min(_warmLanes, _parallel))
                {
                    p = TakeLocked(_warmQ); warm = p != null;
                }
                if (p == null) break;
                // Only the warm path can refuse here. A visible item is admitted even when the
                // ledger gives it no reservation, and PublishLocked reserves again.
                if (!ReserveLocked(p, warm)) { DropLocked(p); continue; }
                p.State = PendingState.Running;
                p.RanAsWarm = warm;
                _running++;
                if (warm) _runningWarm++;
                if (_running > _peakRunning) _peakRunning = _running;
                (started ??= new()).Add(p);
            }
        }
        if (started == null) return;
        foreach (var p in started) Task.Run(() => Decode(p));
    }

    private Pending? TakeLocked(LinkedList<Pending> q)
    {
        while (q.First is { } node)
        {
            q.RemoveFirst();
            var p = node.Value;
            p.Node = null;
            // Items no longer demanded are dropped as they are taken.
            if (HasDemandLocked(p)) return p;
            DropLocked(p);
        }
        return null;
    }

    private void Decode(Pending p)
    {
        var run = false;
        Pending? restart = null;
        lock (_gate)
        {
            // Pump already counted this slot, so every path that does not decode must release it;
            // Complete releases it otherwise, so each slot is released exactly once.
            if (!HasDemandLocked(p)) { ReleaseSlotLocked(p); DropLocked(p); }
            else if (p.Revision != RevisionLocked(p.Url))
            {
                // A republish happened in the fetch tail or before this worker
                // claimed the slot.
                ReleaseSlotLocked(p); RestartLocked(p); restart = p;
            }
            else { run = true; Trace?.Invoke("start", p.Url); }
        }
        if (!run)
        {
            if (restart != null) Task.Run(() => FetchAsync(restart));
            Pump();
            return;
        }

        Interlocked.Increment(ref _decodeStarts);
        T? decoded;
        var started = Stopwatch.GetTimestamp();
        try
        {
            // A pending without a path yields no image.
            decoded = p.Path == null ? null
                : (_planDecode != null ? _planDecode(p.Path, p.Plan)
                   : _decode(p.Path));
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            // Decoding is best effort.
            decoded = null;
        }
        // A missing path is not a decode; counting one would skew the timing.
        if (p.Path != null)
            Garvora.Core.SupportDiag.DiagJournal.Op("photo.decode",
                Stopwatch.GetElapsedTime(started).TotalMilliseconds);
        Complete(p, decoded);
    }

    private void ReleaseSlotLocked(Pending p)
    {
        _running--;
        if (p.RanAsWarm) _runningWarm--;
        if (p.Reservation is { } reserved) _ledger.Cancel(reserved);
        p.Reservation = null;
    }

    private void Complete(Pending p, T? bmp)
    {
        var live = new List<Demand>();
        var handoff = false;
        var stale = false;
        int revision = 0;
        lock (_gate)
        {
            _running--;
            if (p.RanAsWarm) _runningWarm--;
            revision = p.Revision;
            // A result for an older revision is never published. Its reservation is cancelled and
            // the same pending, with its waiters, fetches again.
            if (revision != RevisionLocked(p.Url))
            {
                stale = true;
                if (p.Reservation is { } reserved) _ledger.Cancel(reserved);
                p.Reservation = null;
                RestartLocked(p);
            }
            else
            {
                RemovePendingLocked(p);
                if (bmp != null)
                {
                    foreach (var demand in p.Waiters)
                        if (IsAliveLocked(demand)) live.Add(demand);
                    handoff = live.Count > 0;
                    // The pin taken here when live waiters exist is held until the posted delivery
                    // has run, so trimming cannot evict the bitmap in between.
                    if (!PublishLocked(p, bmp, handoff))
                    {
                        // A failed publish delivers nothing, even to live waiters.
                        if (handoff) live.Clear();
                        handoff = false; // A no-charge remove is not a pin.
                    }
                }
                else if (p.Reservation is { } reserved) _ledger.Cancel(reserved);
                p.Reservation = null;
                p.Waiters.Clear();
            }
        }
        if (stale) Task.Run(() => FetchAsync(p));
        Pump();
        if (stale || bmp == null || live.Count == 0) return;
        Interlocked.Add(ref _deferredShown, live.Count);
        var url = p.Url;
        _post(() =>
        {
            try { Deliver(url, revision, bmp, live); }
            finally { if (handoff) Unpin(url); }
        });
    }

    private void Purge() { lock (_gate) PurgeLocked(); }

    private void PurgeLocked()
    {
        PurgeLocked(_visibleQ); PurgeLocked(_warmQ);
    }

    private void PurgeLocked(LinkedList<Pending> q)
    {
        for (var node = q.First; node != null;)
        {
            var next = node.Next;
            var p = node.Value;
            if (!HasDemandLocked(p))
            {
                q.Remove(node); p.Node = null; DropLocked(p);
            }
            else if (p.Lane == Lane.Visible && !HasVisibleDemandLocked(p))
            {
                MoveLocked(p, Lane.Warm);
            }
            node = next;
        }
    }

    private bool IsAliveLocked(Demand d) =>
        !d.Cancelled && (d.Screen == 0 || d.Screen == _screenGen);

    /// <summary>A pending is visible while any of its waiters is still alive,
    /// even when the limits disable warm work.</summary>
    private bool HasVisibleDemandLocked(Pending p)
    {
        foreach (var d in p.Waiters)
            if (IsAliveLocked(d)) return true;
        return false;
    }

    private bool HasDemandLocked(Pending p) =>
        (p.WarmGen != 0 && p.WarmGen == _warmGen) || HasVisibleDemandLocked(p);

    private void EnqueueLocked(Pending p, Lane lane)
    {
        p.State = PendingState.Queued;
        p.Lane = lane;
        p.Node = (lane == Lane.Visible ? _visibleQ : _warmQ).AddLast(p);
    }

    private void MoveLocked(Pending p, Lane lane)
    {
        var node = p.Node;
        if (node != null) node.List?.Remove(node);
        EnqueueLocked(p, lane);
    }

    private void DropLocked(Pending p)
    {
        RemovePendingLocked(p);
        p.Waiters.Clear();
        Interlocked.Increment(ref _skipped);
    }

    private void RemovePendingLocked(Pending p)
    {
        var node = p.Node;
        if (node != null) { node.List?.Remove(node); p.Node = null; }
        p.State = PendingState.Done;
        // The map entry is removed only while it still refers to this pending; a newer pending for
        // the same URL stays.
        if (_pending.TryGetValue(p.Url, out var f) && ReferenceEquals(f, p))
            _pending.Remove(p.Url);
    }

    /// <summary>The per-decode pixel cap: the lower of the configured limit
    /// and the menu's own cap for the requested width.</summary>
    private long PixelCapLocked() =>
        Math.Min(_limits.MaxPixels,
            PhotoDecodePlanner.MenuPixelCap(_decodeWidth));

    private bool ReserveLocked(Pending p, bool warm)
    {
        var plan = PhotoDecodePlanner.Plan(
            p.Source?.Width, p.Source?.Height, _decodeWidth, PixelCapLocked());
        if (warm)
        {
            var usage = _ledger.Usage();
            // Pinned bytes are left out because they belong to what is on screen. Example:
            // resident 40 MiB, pinned 10, in flight 5, plan 4 gives 39 MiB, which fits a 40 MiB
            // warm budget.
            var fits = _limits.WarmBytes > 0 &&
                       usage.ResidentBytes - usage.PinnedBytes +
                       usage.InflightBytes + plan.Bytes <= _limits.WarmBytes;
            var r = fits ? _ledger.TryReserve(plan.Bytes, required: false) : null;
            if (r == null) { _warmDenied++; return false; }
            p.Reservation = r;
        }
        else p.Reservation = _ledger.TryReserve(plan.Bytes, required: true);
        p.Plan = plan;
        if (plan.Pixels > _maxPlannedPixels) _maxPlannedPixels = plan.Pixels;
        return true;
    }

    private bool PublishLocked(Pending p, T bmp, bool pin)
    {
        var reservation = p.Reservation;
        // A source without an exact estimate is charged the decoded image's
        // real bytes, which may not exceed four times the pixel cap.
        var actual = _bytesOf != null ? _bytesOf(bmp) : p.Plan.Bytes;
        // Example: a pixel cap of 1,000,000 allows at most 4,000,000 actual bytes for an image
        // whose plan is not known.
        if (!p.Plan.Known && actual > PixelCapLocked() * 4L)
        {
            if (reservation != null) _ledger.Cancel(reservation);
            _overCap++; return false;
        }
        // With no reservation, or a warm one now being handed to live waiters, the photo is
        // recharged as required at its actual size.
        if (reservation == null || (!reservation.Required && pin))
        {
            if (reservation != null) _ledger.Cancel(reservation);
            reservation = _ledger.TryReserve(actual, required: true);
        }
        else if (!reservation.Required)
        {
            var warmUsage = _ledger.Usage();
            // Recheck the warm budget with the actual bytes in place of this
            // reservation's estimate; a result that no longer fits is
            // cancelled.
            var fits = p.WarmGen != 0 && p.WarmGen == _warmGen &&
                       _limits.WarmBytes > 0 &&
                       warmUsage.ResidentBytes - warmUsage.PinnedBytes +
                       (warmUsage.InflightBytes - reservation.EstimateBytes) +
                       actual <= _limits.WarmBytes;
            if (!fits) { _ledger.Cancel(reservation); _warmDenied++; return false; }
        }
        if (!_ledger.Commit(reservation!, p.Url, actual, pin))
        {
            _warmDenied++; return false;
        }
        _decoded[p.Url] = bmp!;
        // The new entry may push the cache past its budget or count cap.
        TrimLocked(false);
        return true;
    }

    private void TrimLocked(bool all)
    {
        // The ledger's own candidates go first. The count cap is then enforced from all
        // candidates, and only a key that really left _decoded reduces the excess; with a cap of
        // 200 and 203 decoded, eviction stops after three removals or when candidates run out.
        foreach (var key in _ledger.EvictionCandidates(all))
            EvictLocked(key);
        var over = _decoded.Count - _maxDecoded;
        if (over <= 0) return;
        foreach (var key in _ledger.EvictionCandidates(all: true))
        {
            if (over <= 0) break;
            if (EvictLocked(key)) over--;
        }
    }

    private bool EvictLocked(string key)
    {
        _ledger.Remove(key);
        return _decoded.Remove(key);
    }

    private void Cancel(Demand d)
    {
        lock (_gate)
        {
            // Cancelling only marks the demand dead; its queued work is dropped when taken or
            // purged.
            if (d.Cancelled) return;
            d.Cancelled = true;
            Trace?.Invoke("cancel", d.Url);
        }
    }
}
