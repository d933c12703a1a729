/*
 * Shows a status sheet with an online or offline pill, a pill for the LAN bridge when one is in
 * use, and a line with the sync queue count. Every change to the network, sync-status or
 * LAN-source observables rebuilds the whole body. The view subscribes on Loaded and unsubscribes
 * on Unloaded, so it listens only while it is in the visual tree. Each event posts Render to the
 * view's dispatcher, so the rebuild runs on the UI thread whatever thread raised the event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using Garvora.Sync;

namespace DravaTra.App.Screens;

/// <summary>
/// Command-sheet status report: network, bridge link and queue, with a close action.
/// </summary>
public sealed class PosSyncStatusView : UserControl, IPosSheet
{
    private readonly PosShell _shell;
    private readonly ContentControl _state;

    public PosSyncStatusView(PosShell shell)
    {
        // Render swaps this slot's content. It is kept out of tab order and focus so only the
        // content can take focus.
        _state = new ContentControl { IsTabStop = false, Focusable = false };
        _shell = shell;

        var content = Ux.Column(12, _state, new SyncAttentionBar(shell));
        Content = PosSheet.Frame(
            PosAppStrings.WinCmdStatus, content,
            () => shell.Close(this), "pos-cmd-status-sheet",
            attentionTone: null, attentionLabel: null, sticky: true);

        // Subscribing first and then rendering once means the sheet opens with current values and
        // still catches any change after that.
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
    /// The handler is generic so it fits all three Changed events, whose payload types differ. The
    /// payload is ignored and the whole body is rebuilt.
    /// </summary>
    private void OnChanged<T>(T _) => Dispatcher.BeginInvoke(new Action(Render));

    private void Render()
    {
        var session = _shell.Session;
        var root = new StackPanel();
        var online = session.Network.IsOnline()
            ? Ux.Pill(PosAppStrings.WinCmdOnline, BannerTone.Success, "pos-cmd-status-online")
            : Ux.Pill(PosAppStrings.PosOfflineBadge, BannerTone.Error, "pos-cmd-status-offline");
        online.HorizontalAlignment = HorizontalAlignment.Left;
        root.Children.Add(online);

        var lan = session.Lan.Source.Value;
        // A null source value, or one that is not a bridge, shows no LAN pill.
        if (lan is { Bridge: true })
        {
            // AsOfMs is Unix milliseconds, turned into local clock time such as "14:05". A missing
            // value shows "—".
            var age = lan.AsOfMs is { } ms
                ? DateTimeOffset.FromUnixTimeMilliseconds(ms).ToLocalTime().ToString("HH:mm")
                : "—";
            var lanPill = Ux.Pill(
                $"🖧 {lan.Name ?? "—"} · {age}",
                lan.CloudReachable ? BannerTone.Neutral : BannerTone.Warning);
            lanPill.HorizontalAlignment = HorizontalAlignment.Left;
            lanPill.Margin = new Thickness(0, 8, 0, 0);
            root.Children.Add(lanPill);
        }

        // A count of 0 shows the synced text. A count of 3 shows the queued text built from 3.
        var queue = session.SyncStatus.Value.Waiting;
        var queueLine = Ux.Text(queue > 0 ? PosAppStrings.WinCmdQueued(queue) : PosAppStrings.WinCmdSynced, "Garvora.Text.Body");
        queueLine.Margin = new Thickness(0, 12, 0, 0);
        root.Children.Add(Ux.Group("pos-cmd-status-queue", queueLine, queueLine.Text));

        _state.Content = root;
    }
}
