using System.Collections.Concurrent;
using System.Diagnostics;
using DravaTra.Stubs.RemoteCloud;
using Garvora.Auth.Net;
using Garvora.RemoteSession;
using Garvora.RemoteSession.Contract;
using Garvora.RemoteSession.Coordinator;
using Garvora.RemoteSession.Platform;
using Garvora.RemoteSession.Transport;

namespace DravaTra.Tests.RemoteSession;

public sealed class RemoteSupportJobTests
{
    private const string Token = "id-token-1";

    [Fact]
    public async Task OfferWaitHostExtendEnd()
    {
        await using var cloud = await RemoteCloudServer.StartAsync(Token);
        var ep = Endpoints(cloud, Token);
        using var ui = new UiLoop();
        var window = new FakeWindow();
        var clock = Stopwatch.StartNew();
        // One fake window serves as the frame source, the UI tree source and the command sink. Now
        // comes from a stopwatch for intervals, while WallNow gives Unix milliseconds for expiry
        // times.
        var hosts = new PlatformHostFactory(() => new RemoteHostPorts(window, window, window, new NoRemoteMarks("pos"), ui, ep)
        {
            Sockets = () => new WebSocketRsSocket(),
            Now = () => clock.ElapsedMilliseconds,
            WallNow = () => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            Background = a => Task.Run(a),
        });
        // A 50 ms poll keeps the wait phase short, well inside the 20 s limit that Until enforces.
        var rc = new RemoteSupportController(new RemoteCoordinator(ep, new AuthHttp()),
            () => new HostInfo("native", "windows", "pos", "1.0"), hosts, ui.Post, pollMs: 50);

        // Actions on the controller are posted to the UI loop, so every state change happens on
        // that one thread.
        ui.Post(rc.Allow);
        // offer → waiting → the wait poll matches → the host joins the relay, sends a key frame and the
        // operator's ack makes the channel active
        await Until(() => rc.State is RemoteUiState.Hosting { Phase: "active" });
        // The hosting state is kept so that the expiry after Extend can be compared with it.
        var hosting = (RemoteUiState.Hosting)rc.State;
        Assert.Equal(("Support", "manage"), (hosting.Operator, hosting.Scope));

        ui.Post(rc.Extend);
        // An extension is done once Extending is false again and ExpiresAt has moved past the kept
        // value.
        await Until(() => rc.State is RemoteUiState.Hosting { Extending: false } h && h.ExpiresAt > hosting.ExpiresAt);

        ui.Post(rc.Cancel);
        // The Ended state and the host's end call can arrive at different moments, so the test
        // waits for both.
        await Until(() => rc.State is RemoteUiState.Ended && cloud.Calls.Contains("POST /remote/end?as=host"));
        Assert.Equal("client_cancel", ((RemoteUiState.Ended)rc.State).Reason);
        // The end envelope travels over the relay separately from the HTTP end call, so the test
        // waits for it on its own.
        await Until(() => cloud.Envelopes.Any(e => e.Contains("\"kind\":\"end\"")));

        var kinds = cloud.Envelopes.Select(e => RsJson.Parse(e)).ToList();
        Assert.All(kinds, e => Assert.Null(RsValidate.Envelope(e, "host", [2])));
        // The envelope kinds must be a subset of these five, so any other kind fails the test.
        Assert.Subset(kinds.Select(e => J.Str(J.Get(e, "kind"))).ToHashSet(), new HashSet<string?> { "px.meta", "px.frame", "ui.tree", "state", "end" });
        var calls = cloud.Calls.ToArray();
        // The first call must be the offer and the second a wait poll on an id that starts with
        // rw_.
        Assert.Equal("POST /remote/offer", calls[0]);
        Assert.StartsWith("GET /remote/wait/rw_", calls[1]);
    }

    [Fact]
    public async Task CoordinatorRefusalIsThrownWithItsCode()
    {
        await using var cloud = await RemoteCloudServer.StartAsync(Token);
        var coordinator = new RemoteCoordinator(Endpoints(cloud, "stale-token"), new AuthHttp());
        var e = await Assert.ThrowsAsync<RemoteHttpException>(() => coordinator.OfferAsync(new HostInfo("native")));
        Assert.Equal(("unauthorized", 401), (e.Code, e.Status));
    }

    [Fact]
    public async Task UnreachableDaemonBacksOffFurtherOnEachFailedConnect()
    {
        var connects = new ConcurrentQueue<long>();
        var clock = Stopwatch.StartNew();
        var ep = new RemoteEndpoints(_ => Task.FromResult("http://127.0.0.1:1"), _ => Task.FromResult("ws://127.0.0.1:1/rs"),
            _ => Task.FromResult(Token), _ => Task.FromResult<string>(null!), () => false);
        // The host has run for a minute, so the clock is well past the 30 s stable-link window.
        var channel = new RsChannel("h", ep, null!, a => a(), () => 60_000 + clock.ElapsedMilliseconds,
            () => new DeadSocket(connects, clock), new HighRoll());
        channel.Open();
        // The test waits for three connect attempts and then closes the channel so that no more
        // retries are made.
        await Until(() => connects.Count >= 3);
        channel.Close();
        var at = connects.ToArray();
        // Delays are 0.999 of the cap: 499 ms after the first failure, 999 ms after the second.
        Assert.True(at[2] - at[1] >= 900, $"second retry after {at[2] - at[1]} ms");
    }

    private static RemoteEndpoints Endpoints(RemoteCloudServer cloud, string token) => new(
        _ => Task.FromResult(cloud.ApiBase), _ => Task.FromResult(cloud.WsUrl), _ => Task.FromResult(token),
        _ => Task.FromResult<string>(null!), () => false);

    /// <summary>
    /// Checks the condition every 20 ms and fails the test once 20 seconds have passed.
    /// </summary>
    private static async Task Until(Func<bool> done)
    {
        var limit = Stopwatch.StartNew();
        while (!done())
        {
            Assert.True(limit.Elapsed < TimeSpan.FromSeconds(20), "timed out");
            await Task.Delay(20);
        }
    }

    /// <summary>A daemon that cannot be reached: every connect fails, and its time is logged.</summary>
    private sealed class DeadSocket(ConcurrentQueue<long> connects, Stopwatch clock) : IRsSocket
    {
        /// <summary>
        /// Logs the time of the attempt before failing it, so the gaps between entries are the
        /// backoff delays.
        /// </summary>
        public Task ConnectAsync(Uri uri, string origin, CancellationToken ct)
        {
            connects.Enqueue(clock.ElapsedMilliseconds);
            return Task.FromException(new System.Net.WebSockets.WebSocketException());
        }

        public Task SendAsync(string text, CancellationToken ct) => Task.CompletedTask;
        public Task<string> ReceiveAsync(CancellationToken ct) => Task.FromResult<string>(null!);
        public Task CloseAsync(string reason) => Task.CompletedTask;
        public void Abort() { }
        public void Dispose() { }
    }

    private sealed class HighRoll : Random
    {
        /// <summary>
        /// Always rolling 0.999 pins any jitter near its top, which makes the backoff delays
        /// predictable.
        /// </summary>
        public override double NextDouble() => 0.999;
    }

    /// <summary>A single UI thread: posted actions and timer ticks run on it in order.</summary>
    private sealed class UiLoop : IRemoteDispatcher, IDisposable
    {
        private readonly BlockingCollection<Action> _queue = [];

        /// <summary>
        /// One background thread runs queued actions in order and leaves its loop once
        /// CompleteAdding is called.
        /// </summary>
        public UiLoop() => new Thread(() => { foreach (var a in _queue.GetConsumingEnumerable()) a(); }) { IsBackground = true }.Start();

        /// <summary>
        /// After Dispose, posted actions are dropped instead of being added to a completed queue.
        /// </summary>
        public void Post(Action action) { if (!_queue.IsAddingCompleted) _queue.Add(action); }

        /// <summary>
        /// A timer tick is posted to the UI queue, so it never runs on the timer's own thread.
        /// </summary>
        public IDisposable StartTimer(TimeSpan period, Action tick) => new Timer(_ => Post(tick), null, period, period);

        public void Dispose() => _queue.CompleteAdding();
    }

    /// <summary>A 320×200 window with one button whose picture changes on every capture.</summary>
    private sealed class FakeWindow : IFrameSource, IUiTreeSource, ICommandSink
    {
        private int _frame;

        public (int Width, int Height)? WindowSize() => (320, 200);

        public WindowCapture Capture()
        {
            var px = new byte[320 * 200 * 4];
            // Each capture fills every byte with frame*10, truncated to a byte, so consecutive
            // captures always differ.
            Array.Fill(px, (byte)(_frame++ * 10));
            return new WindowCapture(320, 200, px, 1.0);
        }

        public IDisposable Watch(IHostSignals signals) => new CancellationTokenSource();

        /// <summary>
        /// The single node carries the tag pay-button, the same tag used by the tap command in the
        /// grammar tests.
        /// </summary>
        public UiTreeSnapshot Collect() =>
            new([new UiNode("pay-button", "button", 0, new Box(10, 10, 100, 40), "Pay")], [], "order", null!, true);

        /// <summary>
        /// Every command reports "ok" at once, without doing anything.
        /// </summary>
        public void Execute(NativeCmd cmd, UiNode target, Action<Verdict> done) => done(new Verdict("ok"));
    }
}
