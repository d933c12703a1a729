/*
 * Caches decoded customer-screen images, keyed by path and box size, and fills the cache from a
 * single background loop. Get and Prefetch check the cache under one lock and, on a miss, queue a
 * Pending request; only the request that finds no loop running starts Work through the injected
 * runner. Work takes visible requests before warm ones, probes the size, plans the decode,
 * reserves bytes in the ledger, decodes outside the lock, then commits the bitmap or records a
 * failure and posts Ready. Show pins keys per owner in the ledger, and TrimLocked drops whatever
 * the ledger then names as eviction candidates.
 */
using System.Diagnostics;
using Garvora.Core.Resources;
using DravaTra.App.Ui.Resources;

namespace DravaTra.App.Ui;

/// <summary>
/// 客户屏图片的后台解码缓存。<c>Get</c> 只查缓存：命中直接返回；未命中则入队，
/// 由单个 worker 解码，完成后经 <c>post</c> 派发 <c>Ready</c>，调用方重刷即可命中。
/// 可见请求优先于预热请求；缓存按字节预算记账，超出时淘汰未固定的项。
/// <para><c>probe</c> / <c>decode</c> / <c>bytesOf</c> / <c>post</c> / <c>run</c>
/// 以委托注入；<c>decode</c> 在工作线程执行；缓存整体持锁；<c>Ready</c> 经 <c>post</c> 派发。</para>
/// </summary>
public sealed class CustomerScreenBitmaps<T> where T : class
{
    /// <summary>默认估算字节预算（48MB）。</summary>
    public const long DefaultBudgetBytes = 48L * 1024 * 1024;

    /// <summary>失败集上限——到顶即清。</summary>
    private const int FailedCap = 256;

    private readonly object _gate = new();
    /// <summary>
    /// Decoded bitmaps by key, with the source path kept so eviction can also clean up the per-path
    /// alias index.
    /// </summary>
    private readonly Dictionary<string, (string Path, T Bmp)> _decoded
        = new(StringComparer.Ordinal);
    /// <summary>
    /// Path to the keys decoded for it at any box size; Get uses it to find another size of the
    /// same image, and TrimLocked removes the path once its last key is evicted.
    /// </summary>
    private readonly Dictionary<string, HashSet<string>> _byPath
        = new(StringComparer.Ordinal);
    /// <summary>
    /// Keys whose decode threw or returned null; Get answers these as failed without queuing them
    /// again.
    /// </summary>
    private readonly HashSet<string> _failed = new(StringComparer.Ordinal);
    /// <summary>
    /// Holds both queued and in-flight requests, because an entry is removed only after its decode
    /// finishes, so repeated Gets during a decode coalesce instead of queuing twice.
    /// </summary>
    private readonly Dictionary<string, Pending> _pending
        = new(StringComparer.Ordinal);
    private readonly LinkedList<Pending> _visibleQ = new(); // 可见请求（后入先出）
    private readonly LinkedList<Pending> _warmQ    = new(); // 预热请求（FIFO）
    /// <summary>
    /// Owners are compared by reference, so two equal-valued owner objects still keep separate pin
    /// sets.
    /// </summary>
    private readonly Dictionary<object, HashSet<string>> _shown
        = new(ReferenceEqualityComparer.Instance);
    private bool _working;                        // 单飞：是否正有 worker 在跑
    private readonly Func<string, (int W, int H)?> _probe;
    private readonly Func<string, PhotoDecodePlan, T> _decode;
    private readonly Func<T, long> _bytesOf;
    private readonly Action<Action> _post;
    private readonly Action<Action> _run; // worker 承载
    private readonly DecodedBudgetLedger _ledger;
    private long _decodes, _failedCount, _evicted, _coalesced;
    private double _maxDecodeMs;

    /// <param name="probe">取图片尺寸 (w,h)；不可读 → null。</param>
    /// <param name="decode">按 plan 解码 boxW×boxH 框。</param>
    /// <param name="bytesOf">解码结果的估算字节。</param>
    /// <param name="post">把 Ready 回调派发回调用方线程（WPF dispatcher）。</param>
    /// <param name="budgetBytes">字节预算（默认 48MB）。</param>
    public CustomerScreenBitmaps(
        Func<string, (int W, int H)?> probe,
        Func<string, PhotoDecodePlan, T> decode,
        Func<T, long> bytesOf,
        Action<Action> post,
        long budgetBytes = DefaultBudgetBytes,
        Action<Action>? run = null)
    {
        _probe = probe;
        _decode = decode;
        _bytesOf = bytesOf;
        _post = post;
        // Without an injected runner, Work runs on the thread pool and the returned task is
        // discarded.
        _run = run ?? (a => _ = Task.Run(a));
        _ledger = new DecodedBudgetLedger(budgetBytes);
    }

    public event Action<string, string>? Ready;   // (key, path) → on UI after decode

    public CustomerScreenImageLookup<T> Get(string path, int boxW, int boxH, bool visible = true)
    {
        var key = CustomerScreenImagePlan.Key(path, boxW, boxH);
        var startWorker = false;
        CustomerScreenImageLookup<T> result;
        lock (_gate)
        {
            // An exact hit refreshes the key in the ledger and returns with the third flag true.
            if (_decoded.TryGetValue(key, out var hit)) { _ledger.Touch(key); return new(hit.Bmp, key, true, false); }
            if (_failed.Contains(key)) return new(null, null, false, true);
            startWorker = EnqueueLocked(key, path, boxW, boxH, visible);
            result = new(null, null, false, false);
            // On a visible miss, the first decoded key found at another box size for the same path
            // is returned with the third flag false; the exact key stays queued, and Ready later
            // signals it.
            if (visible && _byPath.TryGetValue(path, out var aliases))
                foreach (var k in aliases)
                    if (_decoded.TryGetValue(k, out var hit2))
                    { _ledger.Touch(k); result = new(hit2.Bmp, k, false, false); break; }
        }
        if (startWorker) _run(Work);   // 仅「首次入队」才起/唤醒 worker
        return result;
    }

    /// <summary>预热一张不会立刻显示的图：以预热优先级入队解码，结果进缓存，
    /// 之后 <c>Get</c> 可直接命中。已缓存/已入队 → 空转；失败进负缓存。</summary>
    public void Prefetch(string path, int boxW, int boxH)
        => Get(path, boxW, boxH, visible: false);

    /// <summary>取消未启动的预热项；<b>不</b>中断工作线程正在解码的项。</summary>
    public void CancelWarm()
    {
        lock (_gate)
        {
            // Only warm items still waiting are dropped; an item already taken by Work is in
            // neither queue, so its decode still completes and commits.
            foreach (var item in _warmQ)
                _pending.Remove(item.Key);
            _warmQ.Clear();
        }
    }

    /// <summary>按宿主标签声明当前可见 key（同一 Path 可有多个 box）。</summary>
    public void Show(object owner, IEnumerable<string> keys)
    {
        lock (_gate)
        {
            var next = new HashSet<string>(keys, StringComparer.Ordinal);
            // 先取当前标签的旧声明，再把同一对象换成新声明。
            var previous = _shown.TryGetValue(owner, out var old) ? old : [];
            // Keys this owner no longer declares are unpinned before new pins are taken, so a key
            // kept across calls is never pinned twice.
            foreach (var stale in previous)
                if (!next.Contains(stale)) _ledger.Unpin(stale);
            var pinned = new HashSet<string>(StringComparer.Ordinal);
            foreach (var key in next)
                if (previous.Contains(key) || (_decoded.ContainsKey(key) && _ledger.Pin(key)))
                    pinned.Add(key);
            if (pinned.Count > 0) _shown[owner] = pinned; else _shown.Remove(owner);
            // Trimming runs after the pins change, so freshly unpinned entries can be evicted in
            // the same call.
            TrimLocked();
        }
    }

    public CustomerScreenImageUsage Usage()
    {
        lock (_gate)
        {
            var ledger = _ledger.Usage();
            return new(_decoded.Count, ledger.ResidentBytes, ledger.PinnedBytes, ledger.BudgetBytes,
                _decodes, _failedCount, _evicted, _coalesced, _visibleQ.Count + _warmQ.Count, _maxDecodeMs);
        }
    }

    /// <summary>测试探针：是否已缓存该 Path/box 的解码位图。</summary>
    public bool Contains(string path, int boxW, int boxH)
    { lock (_gate) return _decoded.ContainsKey(CustomerScreenImagePlan.Key(path, boxW, boxH)); }

    // ——工作者（每项 try/catch 隔离；worker 自身无外逃异常）——

    // 队列契约：相同 key 合并（不重复入队、`_coalesced+1`）；
    // 可见请求可把已入队的预热请求升级到可见队列（key 不变）。
    private bool EnqueueLocked(string key, string path, int boxW, int boxH, bool visible)
    {
        if (_pending.TryGetValue(key, out var ex))
        {
            _coalesced++;
            if (visible && !ex.Visible)
            {
                var node = ex.Node;
                // Node is null while Work is decoding the item and belongs to the visible queue
                // once upgraded, so only a waiting warm item is moved.
                if (node is not null && ReferenceEquals(node.List, _warmQ))
                {
                    _warmQ.Remove(node);
                    ex.Visible = true;
                    // Visible items are added at the front and taken from the front, so the newest
                    // visible request is decoded first.
                    _visibleQ.AddFirst(node);
                }
            }
            return false;
        }
        ex = new Pending(key, path, boxW, boxH, visible);
        _pending[key] = ex;
        ex.Node = visible ? _visibleQ.AddFirst(ex) : _warmQ.AddLast(ex);
        // Only the call that changes _working from false to true returns true, which keeps at most
        // one Work loop running.
        if (_working) return false;
        _working = true;
        return true;
    }

    private void Work()
    {
        while (true)
        {
            Pending p; DecodeReservation? res; PhotoDecodePlan plan; (int W, int H)? size; T bmp; Stopwatch sw; double decodeMs; long bytes;
            lock (_gate)
            {
                // 可见请求优先出队；预热仅在可见队列空时出队
                var node = _visibleQ.First ?? _warmQ.First;
                // Clearing _working under the same lock that enqueue uses means a request added
                // after this check starts a new loop.
                if (node is null) { _working = false; return; }
                node.List!.Remove(node);
                p = node.Value; p.Node = null;
            }
            size = null;
            try { size = _probe(p.Path); } catch (Exception) { }   // probe 失败按无尺寸
            plan = CustomerScreenImagePlan.Fit(size?.W, size?.H, p.BoxW, p.BoxH);
            lock (_gate)
            {
                // The reservation is made before decoding, with visible requests passed as such to
                // the ledger; a refused item is dropped without a failure entry and without a
                // Ready post.
                res = _ledger.TryReserve(plan.Bytes, p.Visible);
                if (res is null)
                {
                    // 预算无法容纳的单项直接放弃，不阻塞后续请求。
                    _pending.Remove(p.Key);
                    continue;
                }
            }
            bmp = default!; sw = Stopwatch.StartNew();
            // Decoding runs outside the lock, so Get and Show stay responsive during slow decodes.
            try { bmp = _decode(p.Path, plan); } catch (Exception) { bmp = default!; }
            decodeMs = sw.Elapsed.TotalMilliseconds;
            bytes = 0;
            // If measuring the bitmap throws, the planned byte count is used instead.
            if (bmp is not null) { try { bytes = _bytesOf(bmp); } catch (Exception) { bytes = plan.Bytes; } }
            lock (_gate)
            {
                _pending.Remove(p.Key);
                // The decode count and maximum time include failed decodes as well as successful
                // ones.
                _decodes++;
                _maxDecodeMs = Math.Max(_maxDecodeMs, decodeMs);
                if (bmp is null)
                {
                    _ledger.Cancel(res!);
                    _failedCount++;
                    // At 256 entries the whole failure set is cleared before adding, so earlier
                    // failures can be retried.
                    if (_failed.Count >= FailedCap) _failed.Clear();
                    _failed.Add(p.Key);
                }
                else
                {
                    // A key any owner is currently showing is committed with a pin request.
                    var pinRequested = _shown.Values.Any(s => s.Contains(p.Key));
                    if (_ledger.Commit(res!, p.Key, bytes, pinRequested))
                    {
                        _decoded[p.Key] = (p.Path, bmp);
                        if (!_byPath.TryGetValue(p.Path, out var aliases)) _byPath[p.Path] = aliases = [];
                        aliases.Add(p.Key);
                        TrimLocked();
                    }
                }
            }
            var key = p.Key;
            var path = p.Path;
            // Ready is posted after every decode, including failures and refused commits, so the
            // caller calls Get again and sees the hit or the failed state.
            _post(() => Ready?.Invoke(key, path));
        }
    }

    private void TrimLocked()
    {
        foreach (var key in _ledger.EvictionCandidates())
        {
            if (_decoded.Remove(key, out var old) && _byPath.TryGetValue(old.Path, out var aliases))
            { aliases.Remove(key); if (aliases.Count == 0) _byPath.Remove(old.Path); }
            // The eviction count grows for each candidate, even one not in the decoded map.
            _ledger.Remove(key); _evicted++;
        }
    }

    /// <summary>
    /// Mutable request record: Visible changes when a warm item is upgraded, and Node is cleared
    /// once Work takes the item.
    /// </summary>
    private sealed class Pending(string key, string path, int boxW, int boxH, bool visible)
    {
        public string Key { get; } = key;
        public string Path { get; } = path;
        public int BoxW { get; } = boxW;
        public int BoxH { get; } = boxH;
        public bool Visible { get; set; } = visible;
        public LinkedListNode<Pending>? Node { get; set; }
    }
}
