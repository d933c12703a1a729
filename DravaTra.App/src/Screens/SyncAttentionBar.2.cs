/*
 * Shows a sync warning bar above the pad. It combines queue and status attention from the session
 * with sync health lines, and hides itself when neither has anything to report. While loaded, it
 * listens to three session change feeds and asks for fresh health every 30 seconds. Each change
 * rebuilds the whole content through Render. The expand flag and the pending discard confirmation
 * are the only state kept between rebuilds.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DravaTra.App.Session;
using DravaTra.Sync;
using DravaTra.App.Ui;
using Garvora.Sync;

namespace DravaTra.App.Screens;

/// <summary>
/// Renders the <see cref="SyncAttention"/> model together with the sync health lines. Quiet by default,
/// expandable on demand, and collapsed entirely when there is nothing to show.
/// </summary>
public sealed class SyncAttentionBar : UserControl
{
    private readonly PosShell _shell;
    /// <summary>
    /// Flipped by clicking the summary card. It survives rebuilds and is reset to false only when
    /// the bar collapses.
    /// </summary>
    private bool _expanded;
    /// <summary>
    /// OperationId of the one item whose row shows the discard confirmation; null means every row
    /// shows its normal action.
    /// </summary>
    private string? _confirmDiscard;
    // Only while this bar is alive: the 30s heartbeat exists to ask the cloud what it knows, and
    // measuring a link nothing is showing would be measuring nothing.
    private readonly System.Windows.Threading.DispatcherTimer _healthTick = new() { Interval = TimeSpan.FromSeconds(30) };

    public SyncAttentionBar(PosShell shell)
    {
        _shell = shell;
        // The refresh is not awaited; new data arrives through SyncHealth.Changed, which triggers
        // Render.
        _healthTick.Tick += (_, _) => shell.Session.RefreshSyncHealthAsync();
        // Subscribing in Loaded and unsubscribing in Unloaded keeps the handlers and the timer
        // paired, so a bar that is loaded again does not add duplicate handlers.
        Loaded += (_, _) =>
        {
            shell.Session.SyncStatus.Changed += OnChanged;
            shell.Session.SyncItems.Changed += OnChanged;
            shell.Session.SyncHealth.Changed += OnChanged;
            _healthTick.Start();
            // Asks for health at once so the first reading does not wait a full tick. Render then
            // draws whatever is cached right now.
            shell.Session.RefreshSyncHealthAsync();
            Render();
        };
        Unloaded += (_, _) =>
        {
            _healthTick.Stop();
            shell.Session.SyncStatus.Changed -= OnChanged;
            shell.Session.SyncItems.Changed -= OnChanged;
            shell.Session.SyncHealth.Changed -= OnChanged;
        };
    }

    /// <summary>Clock formatting handed to the health presenter: the time of day for today,
    /// the date and time otherwise.</summary>
    private static string HealthTime(long ms)
    {
        var t = DateTimeOffset.FromUnixTimeMilliseconds(ms).ToLocalTime();
        // The day is compared in local time. A stamp from earlier today shows the short time
        // ("t"); one from yesterday shows the short date and time ("g").
        return t.Date == DateTime.Today ? t.ToString("t", CultureInfo.CurrentUICulture) : HealthDate(ms);
    }

    private static string HealthDate(long ms) =>
        DateTimeOffset.FromUnixTimeMilliseconds(ms).ToLocalTime().ToString("g", CultureInfo.CurrentUICulture);

    /// <summary>Queue and status events can arrive off the UI thread; repaint on it.</summary>
    private void OnChanged<T>(T _) => Dispatcher.BeginInvoke(Render);

    private void Render()
    {
        var s = _shell.Session;
        var attention = SyncAttention.From(s.SyncStatus.Value, s.SyncItems.Value, s.Text);

        var health = s.SyncHealth.Value;
        var cloudReachable = s.CloudReachable();
        var next = health == null ? null : PosSyncHealth.NextStep(health, cloudReachable, health.AsOfMs);
        // Health lines appear only when a health snapshot exists and its next step needs
        // attention; otherwise the list is empty.
        var lines = health == null || next == null || !PosSyncHealth.NeedsAttention(next)
            ? Array.Empty<PosSyncHealth.Line>()
            : PosSyncHealth.Lines(health, next, s.Text, HealthTime, HealthDate);

        // With nothing to show, the bar collapses and its state is reset, so the next time it
        // appears it starts compact with no confirmation left open.
        if (attention == null && lines.Count == 0)
        {
            _expanded = false;
            _confirmDiscard = null;
            Content = null;
            Visibility = Visibility.Collapsed;
            return;
        }

        Visibility = Visibility.Visible;
        var panel = new StackPanel();
        var summary = new StackPanel();
        foreach (var line in attention?.Lines ?? [])
            summary.Children.Add(Ux.Text(line, "Garvora.Text.Body", bold: true));
        if (lines.Count > 0)
        {
            var rows = new StackPanel();
            // When collapsed, only Pending and Warn lines are shown. The rows panel can therefore
            // be empty even though lines exist.
            foreach (var line in lines.Where(l => _expanded || l.Tone is PosSyncHealth.Tone.Pending or PosSyncHealth.Tone.Warn))
            {
                var run = Ux.Text(line.Text, "Garvora.Text.Body", bold: line.Tone == PosSyncHealth.Tone.Warn);
                run.Margin = new Thickness(0, 4, 0, 0);
                rows.Children.Add(Ux.Group(line.Tag, run, line.Text));
            }
            // The group's text joins every health line, including lines the collapsed filter
            // hides.
            summary.Children.Add(Ux.Group("pos-sync-health", rows, string.Join(" · ", lines.Select(l => l.Text))));
        }
        // Attention lines ["A"] plus health texts ["B", "C"] give "A · B · C". This string labels
        // both the toggle and the outer group.
        var summaryLine = string.Join(" · ", (attention?.Lines ?? []).Concat(lines.Select(l => l.Text)));
        // Danger colours the whole bar; every other state stays a whisper above the pad.
        var danger = attention != null || next?.Risk == PosSyncHealth.Risk.Platform;
        var toggle = Ux.CardButton(summary, null, summaryLine, () =>
        {
            _expanded = !_expanded;
            Render();
        },
            Ux.Argb(danger ? 0xFFB45309 : 0xFF64748B, 1.0),
            Ux.Argb(danger ? 0xFFF59E0B : 0xFF94A3B8, 0.18));
        toggle.Margin = new Thickness(0);
        panel.Children.Add(toggle);

        if (_expanded)
        {
            // The check button needs health lines, a reachable cloud and a non-empty Pending
            // bucket. It only kicks the sync.
            if (lines.Count > 0 && cloudReachable && health != null)
            {
                var bucket = health.Pending;
                if (bucket is { Count: > 0 })
                {
                    var check = Ux.Button(SyncAttention.Strings.Retry(s.Text), Ux.Id("pos-sync-health-check"), () => s.Sync.Kick());
                    check.Margin = new Thickness(0, 6, 0, 0);
                    check.HorizontalAlignment = HorizontalAlignment.Left;
                    panel.Children.Add(check);
                }
            }
            // Per-item action rows are drawn only in the expanded view.
            foreach (var item in attention?.Items ?? [])
                panel.Children.Add(Row(item));
        }

        var body = new Border { Child = panel, Padding = new Thickness(12, 8, 12, 8) };
        body.SetResourceReference(Border.BackgroundProperty, "Garvora.Brand.Surface.Brush");
        Content = Ux.Group("pos-sync-attention", body, summaryLine);
    }

    private UIElement Row(SyncAttentionItem item)
    {
        var s = _shell.Session;
        var text = Ux.Text(item.Text, "Garvora.Text.Body", shrink: true);
        text.VerticalAlignment = VerticalAlignment.Center;

        // Only the item matching _confirmDiscard swaps its single action for the keep and discard
        // pair.
        if (item.Action == SyncAttentionAction.Discard && _confirmDiscard == item.Item.OperationId)
        {
            // Both replies are self-contained: clicking one is the whole answer.
            var keep = Ux.Button(SyncAttention.KeepButton(s.Text), null, () =>
            {
                _confirmDiscard = null;
                Render();
            });
            var confirm = Ux.Button(SyncAttention.DiscardConfirmButton(s.Text), Ux.Id("pos-sync-discard-confirm"),
                () =>
                {
                    _confirmDiscard = null;
                    // This handler does not call Render. The row is redrawn only when a later
                    // Render runs.
                    s.SyncDiscardAsync(item.Item);
                }, ButtonKind.Danger);
            var sentence = Ux.Text(SyncAttention.DiscardConfirm(item.Item, s.Text), "Garvora.Text.Body");
            sentence.Margin = new Thickness(0, 4, 0, 4);
            var column = Ux.Column(4, text, sentence, PosSheet.Actions(keep, confirm));
            return Ux.Group($"pos-sync-item-{item.Item.OperationId}", column, item.Text);
        }

        // Any test id other than retry or ack maps to the discard id.
        var idFor = item.ActionTestId switch
        {
            "pos-sync-retry" => Ux.Id("pos-sync-retry"),
            "pos-sync-ack" => Ux.Id("pos-sync-ack"),
            _ => Ux.Id("pos-sync-discard"),
        };
        var button = Ux.Button(item.ActionLabel, idFor,
            () =>
            {
                // Retry and Acknowledge go to the session without being awaited. Discard only
                // opens the confirmation, and the real discard runs from the confirm button.
                switch (item.Action)
                {
                    case SyncAttentionAction.Retry:
                        s.SyncRetryAsync(item.Item);
                        break;
                    case SyncAttentionAction.Acknowledge:
                        s.SyncAcknowledgeAsync(item.Item);
                        break;
                    default:
                        _confirmDiscard = item.Item.OperationId;
                        Render();
                        break;
                }
            }, item.Action == SyncAttentionAction.Discard ? ButtonKind.Danger : ButtonKind.Normal);
        var row = Ux.Split(text, button);
        row.Margin = new Thickness(0, 6, 0, 0);
        return Ux.Group($"pos-sync-item-{item.Item.OperationId}", row, item.Text);
    }
}
