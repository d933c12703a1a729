using System;

namespace DravaTra.App.Screens;

/// <summary>Coalescing queue for hall rendering. Notifications can arrive back-to-back;
/// rendering each one immediately would rebuild the table canvas many times. Requests only
/// mark the queue dirty, and at most one posted dispatch renders the latest state.</summary>
internal sealed class HallRenderQueue(
    Action<Action> post,
    Func<bool> alive,
    Action<bool> run
)
{
    private readonly object _lock = new();
    private readonly Action<Action> _post = post;
    private readonly Func<bool> _alive = alive;
    private readonly Action<bool> _run = run;
    private int _generation;
    private bool _scheduled;
    private bool _pending;
    private bool _ordersOnly;
    private int _requests;
    private int _posted;
    private int _runs;

    public int Requests { get { lock (_lock) return _requests; } }
    public int Posted { get { lock (_lock) return _posted; } }
    public int Runs { get { lock (_lock) return _runs; } }
    public bool Pending { get { lock (_lock) return _pending; } }

    /// <summary>Request a hall render. A full render supersedes the orders-only form; only
    /// a wave of orders-only requests keeps the cheaper orders-only render.</summary>
    public void Request(bool ordersOnly = false)
    {
        int generation;
        lock (_lock)
        {
            _requests++;
            // The first request of a wave sets the flag. After that, the wave stays orders-only
            // only while every request asks for it; one full request makes the run full.
            _ordersOnly = _pending ? _ordersOnly && ordersOnly : ordersOnly;
            _pending = true;
            // A drain is already posted, so this request only folds into the pending flags. The
            // result is one post per wave.
            if (_scheduled) return;
            _scheduled = true;
            _posted++;
            generation = _generation;
        }

        // The post is made outside the lock, so caller code never runs while the lock is held.
        _post(() => Drain(generation));
    }

    private void Drain(int generation)
    {
        lock (_lock)
        {
            // A Cancel since posting changed the generation, so this stale drain does nothing.
            if (generation != _generation)
                return;
            // Cleared before the pending check, so any later Request posts a fresh drain.
            _scheduled = false;
            if (!_pending)
                return;
        }

        // If the screen is not alive, the request stays pending with nothing scheduled, and the
        // next Request posts again.
        if (!_alive())
            return;

        bool ordersOnly;
        lock (_lock)
        {
            ordersOnly = _ordersOnly;
            // Cleared before _run, so requests made during the render start a new wave.
            _pending = false;
            _ordersOnly = false;
            _runs++;
        }

        _run(ordersOnly);
    }

    /// <summary>Marks pending requests as satisfied by a render the caller already did.</summary>
    public void Rendered()
    {
        lock (_lock)
        {
            // _scheduled is left as is; a drain that is already posted finds nothing pending and
            // returns.
            _pending = false;
            _ordersOnly = false;
        }
    }

    /// <summary>Invalidate drains from a detached screen and drop remembered intent.</summary>
    public void Cancel()
    {
        lock (_lock)
        {
            _generation++;
            _scheduled = false;
            _pending = false;
            _ordersOnly = false;
        }
    }
}
