/*
 * Shows the network pill, an optional LAN bridge pill and the sync queue line, and rebuilds them
 * whenever one of three session values changes. Subscriptions are added on Loaded and removed on
 * Unloaded, so the sheet only updates while it is in the visual tree. Each Render builds a new
 * StackPanel and swaps it into _state. The SyncAttentionBar sits outside _state and is never
 * rebuilt here.
 */
using System.Windows.Controls;
using System.Windows.Threading;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using Garvora.Sync;

namespace DravaTra.App.Screens;

/// The "Status" sheet body: the online / offline pill, the LAN bridge row, and the
/// queued / synced line, with the sync attention bar stacked under it. Live while open.
public sealed class PosSyncStatusView : UserControl, IPosSheet
{
    private readonly PosShell _shell;
    /// <summary>
    /// Holds the body that Render rebuilds; it is not focusable, so keyboard focus skips the
    /// wrapper and goes to its content.
    /// </summary>
    private readonly ContentControl _state = new() { IsTabStop = false, Focusable = false };

    public PosSyncStatusView(PosShell shell)
    {
        _shell = shell;
        var panel = Ux.Column(12,
            _state,
            new SyncAttentionBar(shell));
        Content = PosSheet.Frame(PosAppStrings.WinCmdStatus, panel,
            () => shell.Close(this),
            "pos-cmd-status-sheet", shellOwned: true);

        // Render runs once after subscribing, so the first paint shows current values rather than
        // waiting for a change.
        Loaded += (_, _) =>
        {
            shell.Session.Network.Online.Changed += OnChanged;
            shell.Session.SyncStatus.Changed += OnChanged;
            shell.Session.Lan.Source.Changed += OnChanged;
            Render();
        };
        Unloaded += (_, _) =>
        {
            shell.Session.Network.Online.Changed -= OnChanged;
            shell.Session.SyncStatus.Changed -= OnChanged;
            shell.Session.Lan.Source.Changed -= OnChanged;
        };
    }

    /// <summary>
    /// Generic so one handler fits all three Changed events whatever their payload; the payload is
    /// ignored and Render rereads current values. BeginInvoke queues the render on this view's
    /// dispatcher, and each change queues its own render.
    /// </summary>
    private void OnChanged<T>(T _) => Dispatcher.BeginInvoke(Render);

    private void Render()
    {
        var session = _shell.Session;
        var body = new StackPanel();

        var net = session.Network.IsOnline()
            ? Ux.Pill(PosAppStrings.WinCmdOnline, 0xFF059669, "pos-cmd-status-online")
            : Ux.Pill(PosAppStrings.PosOfflineBadge, 0xFFDC2626, "pos-cmd-status-offline");
        net.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
        body.Children.Add(net);

        // LAN bridge pill, shown only while the bridge is on.
        var lan = session.Lan.Source.Value;
        // The property pattern is also false when no source value is set.
        if (lan is { Bridge: true })
        {
            // AsOfMs is read as Unix milliseconds and shown as local hour:minute; with no
            // timestamp a dash is shown.
            var asOf = lan.AsOfMs.HasValue
                ? System.DateTimeOffset.FromUnixTimeMilliseconds(lan.AsOfMs.Value).ToLocalTime().ToString("HH:mm")
                : "—";
            var lanPill = Ux.Pill("🖧 " + (lan.Name ?? "—") + " · " + asOf,
                lan.CloudReachable ? 0xFF0284C7 : 0xFFD97706);
            lanPill.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            lanPill.Margin = new System.Windows.Thickness(0, 8, 0, 0);
            body.Children.Add(lanPill);
        }

        var waiting = session.SyncStatus.Value.Waiting;
        // Any count of zero or less shows the synced text instead of the queued count.
        var queue = Ux.Text(waiting > 0 ? PosAppStrings.WinCmdQueued(waiting) : PosAppStrings.WinCmdSynced,
            "Garvora.Text.Body", null, false, true);
        queue.Margin = new System.Windows.Thickness(0, 12, 0, 0);
        body.Children.Add(Ux.Group("pos-cmd-status-queue", queue, queue.Text));

        _state.Content = body;
    }
}
