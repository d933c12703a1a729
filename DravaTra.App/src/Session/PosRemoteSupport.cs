using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Threading;
using Garvora.Core.Net;
using Garvora.Core.Support;
using DravaTra.App.Screens;
using DravaTra.App.Ui;
using Garvora.RemoteSession;
using Garvora.RemoteSession.Coordinator;
using Garvora.RemoteSession.Http;
using Garvora.RemoteSession.Marks;
using Garvora.RemoteSession.Platform;
using Garvora.RemoteSession.Wpf;
using Garvora.UI.Strings;

namespace DravaTra.App.Session {

/// Opens the relay's WebSocket with the handshake Origin set to the origin of
/// the admin URL; a plain GET otherwise.
public sealed class PosWsTransport(Func<string> origin) : IWsTransport {
  public async Task<IWsConnection> ConnectAsync(Uri uri, CancellationToken ct) {
    var ws = new System.Net.WebSockets.ClientWebSocket();
    // Sends keep-alive frames every 20 seconds while the socket is idle.
    ws.Options.KeepAliveInterval = TimeSpan.FromSeconds(20);
    try {
      // Read at every connect, so a changed admin URL takes effect on the next connection.
      var o = OriginOf(origin());
      if (o is not null) ws.Options.SetRequestHeader("Origin", o);
      await ws.ConnectAsync(uri, ct).ConfigureAwait(false);
    } catch { ws.Dispose(); throw; }
    return new Connection(ws);
  }

  /// scheme://authority of the admin URL. A relative, non-http(s) or
  /// unparsable one gives null, and the handshake goes out without an Origin.
  public static string? OriginOf(string? adminBase) {
    try {
      // Trim first, so stray whitespace around a pasted URL still parses. Only scheme, host and
      // port survive; any path or query is dropped.
      return Uri.TryCreate(adminBase?.Trim(), UriKind.Absolute, out var u) && u.Scheme is "https" or "http"
        ? u.GetLeftPart(UriPartial.Authority)
        : null;
    } catch (Exception) { return null; }
  }

  private sealed class Connection(System.Net.WebSockets.ClientWebSocket ws)
      : IWsConnection {
    /// <summary>
    /// ClientWebSocket permits only one outstanding send, so concurrent SendTextAsync calls queue
    /// here.
    /// </summary>
    private readonly SemaphoreSlim _send = new(1, 1);

    /// <summary>
    /// Stays null until the peer's close frame has been received.
    /// </summary>
    public int? CloseCode => ws.CloseStatus is { } s ? (int)s : null;

    public async Task SendTextAsync(string text, CancellationToken ct) {
      // A cancel while waiting throws before the try, so Release runs only for a slot that was
      // actually taken.
      await _send.WaitAsync(ct).ConfigureAwait(false);
      try {
        await ws.SendAsync(new ArraySegment<byte>(System.Text.Encoding.UTF8.GetBytes(text)),
          System.Net.WebSockets.WebSocketMessageType.Text, endOfMessage: true,
          ct).ConfigureAwait(false);
      } finally { _send.Release(); }
    }

    /// null on a close frame or a WebSocketException.
    public async Task<string?> ReceiveTextAsync(CancellationToken ct) {
      var chunk = new byte[16 * 1024];
      using var all = new MemoryStream();
      try {
        while (true) {
          var r = await ws.ReceiveAsync(new ArraySegment<byte>(chunk), ct).ConfigureAwait(false);
          if (r.MessageType == System.Net.WebSockets.WebSocketMessageType.Close)
            return null;
          // Frames are accumulated and decoded only once at EndOfMessage. A UTF-8 character split
          // across two 16 KiB chunks therefore still decodes correctly.
          all.Write(chunk, 0, r.Count);
          if (r.EndOfMessage) break;
        }
        return System.Text.Encoding.UTF8.GetString(all.ToArray());
      } catch (System.Net.WebSockets.WebSocketException) { return null; }
    }

    public async ValueTask DisposeAsync() {
      // Best-effort close handshake; the socket is dropped either way.
      try {
        if (ws.State == System.Net.WebSockets.WebSocketState.Open) {
          // A peer that never answers cannot hold disposal up for more than two seconds.
          using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(2));
          await ws.CloseOutputAsync(System.Net.WebSockets.WebSocketCloseStatus
            .NormalClosure, null, cts.Token).ConfigureAwait(false);
        }
      } catch (Exception e) when (e is System.Net.WebSockets.WebSocketException
          or OperationCanceledException or ObjectDisposedException) { }
      ws.Dispose();
      _send.Dispose();
    }
  }
}

}

namespace DravaTra.App.Remote {

/// One per operator window. Owns a RemoteSupport and the small indicator bar at
/// the bottom of that one window.
public sealed class PosRemoteSupport : IDisposable {
  private readonly PosWindow _window;

  /// A window that stays without a shell longer than this is being navigated
  /// off, not mid-swap: its support ends.
  public static readonly TimeSpan ShellGrace = TimeSpan.FromSeconds(3);

  // the one support per window; the shells are rebuilt, the window is not
  private static readonly ConditionalWeakTable<PosWindow, PosRemoteSupport> ByWindow = new();

  /// <summary>
  /// Runs on the window's dispatcher, so Tick, Detach and Bind never race each other.
  /// </summary>
  private readonly DispatcherTimer _grace;

  /// null while detached: the host then reports "sign-in", at the root,
  /// nothing to go back to.
  private PosShell? _shell;

  /// Last state kind logged, so a change is logged once.
  private RemoteStateKind _lastKind;

  private bool _disposed;

  private PosRemoteSupport(PosWindow window, PosShell shell, string account) {
    _window = window;
    this.Account = account;
    var current = shell.Session;
    var marks = new PosRemoteMarks();
    var config = new RemoteSupportConfig(marks, Program.Version, "windows",
      new WpfRemoteDispatcher(window.Dispatcher), () => {
        // The callbacks read _shell on each call, not at construction, so the host follows every
        // rebind.
        var host = new WpfWindowHost(window, marks,
          new WpfHostOptions {
            Screen = () => _shell?.RemoteScreen() ?? "sign-in",
            AtRoot = () => _shell?.RemoteAtRoot ?? true,
            Back = () => _shell?.RemoteBack() ?? false,
          });
        return (host, host, host);
      });
    this.Remote = RemoteSupport.ForSession(current.Auth.Sessions,
      current.Auth.Http, Path.Combine(current.DataRoot, "remote-support-code.json"),
      config);
    this.Remote.Changed += OnChanged;
    // One-shot per detach: Tick stops it. It ends support only if no Bind arrived during the span.
    _grace = new DispatcherTimer(DispatcherPriority.Normal, window.Dispatcher) {
      Interval = ShellGrace,
    };
    _grace.Tick += (_, _) => {
      _grace.Stop();
      if (_shell is null) End();
    };
    // Closing the window ends support at once, without waiting for the grace span.
    window.Closed += (_, _) => End();
  }

  public string Account { get; }

  public RemoteSupport Remote { get; }

  /// The window's active support, or null (never started, or it ended). Goes
  /// through the same registry as Attach.
  public static PosRemoteSupport? Of(PosWindow window) =>
    ByWindow.TryGetValue(window, out var support) && !support._disposed ? support : null;

  /// Starts (or adopts) the window's support once an account key exists; drops
  /// it when that key is gone. Called on every shell bind.
  public static PosRemoteSupport? Attach(PosShell shell) {
    var window = shell.Window;
    var current = shell.Session;

    // No account key in station mode: no support is started there.
    var account = current.StationMode.Value ? null
      : current.Auth.Sessions.CacheAccountKey;
    // Only one RemoteSupport ever lives per window. Any entry that is not reused is ended before a
    // new one starts.
    if (ByWindow.TryGetValue(window, out var existing)) {
      // The same account keeps its support; a different account must not
      // inherit it.
      if (!existing._disposed && account is not null
          && existing.Account == account) {
        existing.Bind(shell);
        return existing;
      }
      // A switch to station mode also lands here: account is null, so the old support ends and
      // nothing replaces it.
      existing.End();
    }
    if (account is null) return null;
    var support = new PosRemoteSupport(window, shell, account);
    // AddOrUpdate replaces an entry that was disposed directly, which End then never removed.
    ByWindow.AddOrUpdate(window, support);
    support.Bind(shell);
    return support;
  }

  /// The window lost its shell. Keep the support: the window's own Closed ends
  /// it, and the common case — a swap between detach and attach — resolves
  /// inside the grace span.
  public static void Detach(PosShell shell) {
    var support = Of(shell.Window);
    // A late Detach from an older shell, after a newer one has bound, is ignored.
    if (support is null || !ReferenceEquals(support._shell, shell)) return;
    support._shell = null;
    // Stop then Start restarts the full three seconds, rather than continuing an earlier
    // countdown.
    support._grace.Stop();
    support._grace.Start();
  }

  private void Bind(PosShell shell) {
    // A rebind within the span cancels the pending end.
    _grace.Stop();
    _shell = shell;
    // Pushes the current state at once, so a fresh shell doesn't wait for the next Changed.
    shell.ShowRemoteIndicator(this.Remote.State);
  }

  /// Logs each change of state kind, with the end reason or failure code.
  private void OnChanged() {
    var kind = this.Remote.Kind;
    if (kind != _lastKind) {
      _window.Log.Info("remote", $"state {_lastKind}>{kind}"
        + (this.Remote.State is RemoteUiState.Ended ended ? " reason=" + ended.Reason
          : this.Remote.State is RemoteUiState.Failed failed ? " code=" + failed.Code : ""));
      _lastKind = kind;
    }
    // Updates on every Changed, not only on a kind change, so phase changes such as pausing still
    // reach the bar.
    _shell?.ShowRemoteIndicator(this.Remote.State);
  }

  /// Signed out or superseded: the support goes too. Restart-on-current-account
  /// stays the *next sign-in's* business (Attach), not this one's.
  private void End() {
    // Idempotent: the grace Tick and window Closed may both arrive.
    if (_disposed) return;
    Dispose();
    ByWindow.Remove(_window);
  }

  public void Dispose() {
    if (_disposed) return;
    _disposed = true;
    _grace.Stop();
    // Unsubscribe before disposing Remote, so a Changed raised during disposal doesn't touch a
    // half-torn-down object.
    this.Remote.Changed -= OnChanged;
    this.Remote.Dispose();
    // Clears the shell's bar before the reference is dropped.
    _shell?.ShowRemoteIndicator(new RemoteUiState.Idle());
    _shell = null;
  }
}

/// The support indicator: who is connected, and a button to cancel.
public sealed class RemoteIndicatorBar : UserControl {
  private readonly TextBlock _text = Ux.Text("", "Garvora.Text.Body", wrap: true);

  public RemoteIndicatorBar(Action cancel) {
    _text.VerticalAlignment = VerticalAlignment.Center;
    // Long operator labels wrap instead of pushing the cancel button off-screen.
    _text.MaxWidth = 720;
    var stop = Ux.Button(RemoteSupportStrings.SupportCancel,
      "remote-support-indicator-cancel", cancel, ButtonKind.Danger);
    stop.Margin = new Thickness(12, 0, 0, 0);
    stop.VerticalAlignment = VerticalAlignment.Center;

    var row = new DockPanel { LastChildFill = true };
    // The right-docked button must be added before the text, which then fills the remaining width.
    DockPanel.SetDock(stop, Dock.Right);
    row.Children.Add(stop);
    row.Children.Add(_text);

    var frame = new Border {
      Child = row,
      Padding = new Thickness(14, 6, 8, 6),
      Margin = new Thickness(0, 6, 0, 0),
    };
    frame.SetResourceReference(Border.BackgroundProperty, "Pos.BgPanel");
    frame.SetResourceReference(Border.BorderBrushProperty, "Pos.Danger");
    frame.BorderThickness = new Thickness(2);
    frame.SetResourceReference(Border.CornerRadiusProperty, "Pos.RadiusMd");
    AutomationProperties.SetAutomationId(this, "remote-support-indicator");
    HorizontalAlignment = HorizontalAlignment.Center;
    VerticalAlignment = VerticalAlignment.Top;
    Content = frame;
  }

  public void Update(RemoteUiState.Hosting s) {
    var who = RemoteSupportTexts.OperatorLabel(s);
    // Only the "paused" phase gets the paused wording; every other phase reads as active.
    _text.Text = s.Phase == "paused"
      ? RemoteSupportStrings.SupportIndicatorPaused(who)
      : RemoteSupportStrings.SupportIndicator(who);
    // The accessible name tracks the visible text.
    AutomationProperties.SetName(this, _text.Text);
  }
}

/// Loud and present: the window cannot be touched until the operator answers.
/// Back is refused while it shows — answering is the only way out.
public sealed class RemoteRequestView : UserControl, IPosSheet {
  private readonly TextBlock _left;

  public RemoteRequestView(IncomingRequest request, Action accept,
    Action decline) {
    _left = Ux.Muted("");
    Request = request;
    var who = request.Self ? RemoteSupportStrings.RequestTextSelf : RemoteSupportStrings.RequestText(RemoteSupportTexts.RequesterLabel(request));
    var body = new StackPanel();
    var text = Ux.Text(who, "Garvora.Text.Body", wrap: true);
    text.Margin = new Thickness(0, 0, 0, 8);
    body.Children.Add(text);
    body.Children.Add(Ux.Muted(RemoteSupportTexts.Scope(request.Scope)));
    body.Children.Add(_left);

    var declineButton = Ux.Button(RemoteSupportStrings.RequestDecline,
      "remote-support-request-decline", decline);
    var acceptButton = Ux.Button(RemoteSupportStrings.RequestAccept,
      "remote-support-request-accept", accept, ButtonKind.Primary);
    acceptButton.Margin = new Thickness(8, 0, 0, 0);
    var actions = new StackPanel { Orientation = Orientation.Horizontal,
      HorizontalAlignment = HorizontalAlignment.Right };
    actions.Children.Add(declineButton);
    actions.Children.Add(acceptButton);

    // A no-op close and dismissible: false leave accept and decline as the only exits.
    Content = PosSheet.Frame(RemoteSupportStrings.RequestTitle, body, () => { },
      "remote-support-request", actions, dismissible: false);
    AutomationProperties.SetName(this, RemoteSupportStrings.RequestTitle);
    // The remaining time is computed only when Update runs; the text does not tick on its own.
    Update();
  }

  public IncomingRequest Request { get; }

  public void Update() =>
    _left.Text = RemoteSupportStrings.RequestLeft(RemoteSupportTexts.Mmss(
      Request.ExpiresAt - RemoteSupportTexts.Now()));

  public bool OnBack() => true;

  public bool CanDismiss => false;
}

}
