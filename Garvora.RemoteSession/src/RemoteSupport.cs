using System.Diagnostics;
using Garvora.Auth.Account;
using Garvora.Auth.Net;
using Garvora.Auth.Session;
using Garvora.RemoteSession.Contract;
using Garvora.RemoteSession.Coordinator;
using Garvora.RemoteSession.Platform;
using Garvora.RemoteSession.Transport;

namespace Garvora.RemoteSession;

/// <summary>
/// Remote support for one window of a signed-in session: the <see cref="RemoteSupportController"/>
/// lifecycle wired to the session's coordinator, relay and window host, plus the account's
/// support code and the watch for incoming requests.
/// </summary>
public sealed class RemoteSupport : RemoteSupportController, IDisposable
{
    /// <summary>How often a watched block asks whether a request is waiting.</summary>
    public static readonly TimeSpan RequestWatchPeriod = TimeSpan.FromSeconds(5);

    private readonly SupportCodeClient _codes;
    private readonly IRemoteDispatcher _dispatcher;
    private readonly List<IDisposable> _watches = [];
    private bool _disposed;

    private RemoteSupport(IRemoteCoordinatorApi coordinator, RemoteEndpoints endpoints, SupportCodeClient codes,
        RemoteSupportConfig config)
        : base(coordinator,
            () => new HostInfo("native", config.Platform, config.Marks.App, SafeVersion(config.Version)),
            new PlatformHostFactory(() => Ports(endpoints, config)),
            config.Dispatcher.Post)
    {
        _codes = codes;
        _dispatcher = config.Dispatcher;
    }

    /// <summary>Support for the signed-in <paramref name="sessions"/>; the support code is cached in
    /// <paramref name="codePath"/>.</summary>
    public static RemoteSupport ForSession(SessionManager sessions, AuthHttp http, string codePath, RemoteSupportConfig config)
    {
        var ep = SessionEndpoints.For(sessions);
        return new RemoteSupport(new RemoteCoordinator(ep, http), ep,
            new SupportCodeClient(http, codePath, ep.ApiBase, ep.Token, ep.Origin, () => sessions.CacheAccountKey), config);
    }

    /// <summary>The state's kind; a session the operator may drive (manage scope) reads as
    /// <see cref="RemoteStateKind.ControlDenied"/>: the window's own prompts stay out of its way.</summary>
    public RemoteStateKind Kind => State is RemoteUiState.Hosting { Scope: "manage" } ? RemoteStateKind.ControlDenied : State.Kind;

    /// <summary>The account's support code: the cached one at once, then the cloud's; null while unknown.</summary>
    public string? SupportCode { get; private set; }

    /// <summary>Shows the cached code, then loads the current one. A failed load keeps what shows.</summary>
    public void RefreshCode()
    {
        if (_disposed) return;
        SetCode(_codes.Cached());
        _ = LoadCodeAsync();
    }

    private async Task LoadCodeAsync()
    {
        try
        {
            var code = await _codes.LoadAsync().ConfigureAwait(false);
            _dispatcher.Post(() => SetCode(code));
        }
        catch (Exception ex) when (ex is not OutOfMemoryException) { }
    }

    private void SetCode(string? code)
    {
        if (code is null || code == SupportCode || _disposed) return;
        SupportCode = code;
        OnChanged();
    }

    /// <summary>Checks for an incoming request now and every <see cref="RequestWatchPeriod"/>
    /// until the returned handle is disposed.</summary>
    public IDisposable WatchRequests()
    {
        RefreshRequest();
        var timer = _dispatcher.StartTimer(RequestWatchPeriod, RefreshRequest);
        _watches.Add(timer);
        return new Watch(this, timer);
    }

    /// <summary>Ends any wait or hosted session and stops every watch.</summary>
    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        foreach (var w in _watches) w.Dispose();
        _watches.Clear();
        if (!State.IsQuiet) Cancel();
    }

    private static RemoteHostPorts Ports(RemoteEndpoints endpoints, RemoteSupportConfig config)
    {
        var (frames, tree, commands) = config.Host();
        var clock = Stopwatch.StartNew();
        return new RemoteHostPorts(frames, tree, commands, config.Marks, config.Dispatcher, endpoints)
        {
            Sockets = () => new WebSocketRsSocket(),
            Now = () => clock.ElapsedMilliseconds,
            WallNow = () => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            Background = a => Task.Run(a),
        };
    }

    private sealed class Watch(RemoteSupport owner, IDisposable timer) : IDisposable
    {
        public void Dispose()
        {
            timer.Dispose();
            owner._watches.Remove(timer);
        }
    }
}
