namespace DravaTra.App.Screens;

/// <summary>Coalesces list refresh requests into at most one run per dispatcher
/// hop. A body/row mutation calls <see cref="Request"/>; the callback runs once,
/// after the dispatcher gets a turn — so a burst of requests rebuilds exactly
/// once. <c>post</c>/<c>run</c> are injected so the once-per-hop contract is
/// testable with a deferred queue.</summary>
internal sealed class ReceiptsListCoalescer(
    System.Action<System.Action> post,
    System.Action run
) {
    private bool _queued;

    public int Runs { get; private set; }

    public bool Queued => _queued;

    public void Request() {
        if (_queued) return;
        _queued = true;
        post(() => {
            // Cancel clears the flag, so an already posted callback does nothing. If Request
            // follows Cancel, two callbacks are pending. The first runs and clears the flag, and
            // the second then returns, so there is still one run.
            if (!_queued) return;
            _queued = false;
            Runs++;
            run();
        });
    }

    /// <summary>Drops a queued refresh (an inline one-shot run covers it).</summary>
    public void Cancel() => _queued = false;
}
