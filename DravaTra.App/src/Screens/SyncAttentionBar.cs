/*
 * Builds a collapsible band from two sources: SyncAttention items derived from the session's sync
 * status and items, and PosSyncHealth lines derived from the health snapshot and cloud
 * reachability. Render rebuilds the whole content from current session values each time. It runs
 * on load, through the dispatcher whenever any of three session signals fires, and after local
 * taps; a 30-second timer only requests a health refresh. _expanded and _confirmDiscard are the
 * only state kept between renders, and both reset when the band hides. Discarding takes two taps:
 * the first swaps the row for a keep-or-discard confirmation.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Threading;
using Garvora.Core.Support;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Sync;
using Garvora.Sync;

namespace DravaTra.App.Screens;

/// <summary>
/// The thin band that keeps a <see cref="SyncAttention"/> row visible:
/// health in words, then each held item with its exact cause and the one safe next step.
/// Collapsed by default so it does not cover work; expansion adds the per-item actions.
/// Hidden entirely when everything is sent and accepted. Re-renders from the session
/// signals, so a refresh, an action or a terminal change all update it without reopening.
/// </summary>
public sealed class SyncAttentionBar : UserControl
{
    private readonly PosShell _shell;
    /// <summary>
    /// When true, the band shows every health line, the check button and the per-item rows; the
    /// card and the toggle both flip it.
    /// </summary>
    private bool _expanded;
    // The operation whose discard is awaiting the second, explicit tap.
    private string? _confirmDiscard;
    /// <summary>
    /// Runs only between Loaded and Unloaded. Each tick asks the session for fresh health and does
    /// not render by itself.
    /// </summary>
    private readonly DispatcherTimer _healthTick = new() { Interval = TimeSpan.FromSeconds(30) };

    public SyncAttentionBar(PosShell shell)
    {
        _shell = shell;
        _healthTick.Tick += (_, _) => shell.Session.RefreshSyncHealthAsync();

        // Signal handlers only while the bar is on screen, so an unloaded bar does not keep
        // repainting or stay reachable from the session's signals.
        Loaded += (_, _) =>
        {
            // Render is also called directly below, so the band fills on load without waiting for
            // a signal.
            shell.Session.SyncStatus.Changed += OnChanged;
            shell.Session.SyncItems.Changed += OnChanged;
            shell.Session.SyncHealth.Changed += OnChanged;
            _healthTick.Start();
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

    // Every Changed re-renders through the dispatcher.
    private void OnChanged<T>(T _) =>
        Dispatcher.BeginInvoke(Render);

    // Time of day for today, date and time otherwise.
    private static string HealthTime(long ms) =>
        DateTimeOffset.FromUnixTimeMilliseconds(ms).ToLocalTime().Date == DateTime.Today
            ? DateTimeOffset.FromUnixTimeMilliseconds(ms).ToLocalTime()
                .ToString("t", System.Globalization.CultureInfo.CurrentUICulture)
            : HealthDate(ms);

    /// <summary>
    /// General short date and time in the UI culture. HealthTime falls back to it for any instant
    /// whose local date is not today, so a timestamp from yesterday evening shows both date and
    /// time rather than just the hour.
    /// </summary>
    private static string HealthDate(long ms) =>
        DateTimeOffset.FromUnixTimeMilliseconds(ms).ToLocalTime()
            .ToString("g", System.Globalization.CultureInfo.CurrentUICulture);

    private void Render()
    {
        var session = _shell.Session;
        var attention =
            SyncAttention.From(session.SyncStatus.Value, session.SyncItems.Value, session.Text);

        var health = session.SyncHealth.Value;
        var links = session.CloudReachable();
        // Without a health snapshot there is no next step, and so no health lines.
        var next = health == null ? null : PosSyncHealth.NextStep(health, links, health.AsOfMs);
        // Health lines appear only when NeedsAttention accepts the next step; otherwise the list
        // is empty.
        var healthLines = health is { } h && next is not null && PosSyncHealth.NeedsAttention(next)
            ? PosSyncHealth.Lines(
                h, next, session.Text, HealthTime, HealthDate)
            : (IReadOnlyList<PosSyncHealth.Line>)Array.Empty<PosSyncHealth.Line>();

        // Hiding clears both pieces of state, so the band reappears collapsed and with no discard
        // awaiting confirmation.
        if (attention is null && healthLines.Count == 0)
        {
            _expanded = false;
            _confirmDiscard = null;
            Content = null;
            Visibility = Visibility.Collapsed;
            return;
        }

        Visibility = Visibility.Visible;
        var col = new StackPanel();

        var lines = attention?.Lines ?? [];
        var detail = new StackPanel();
        foreach (var line in lines)
            detail.Children.Add(Ux.Text(line, wrap: true));
        if (healthLines.Count > 0)
        {
            var healthDetail = new StackPanel();
            // When collapsed, only Warning and Bad lines are drawn; when expanded, every line is.
            // Only Bad lines wrap.
            foreach (var hl in healthLines.Where(l => _expanded
                     || l.Tone is PosSyncHealth.Tone.Warning or PosSyncHealth.Tone.Bad))
            {
                var text = Ux.Text(hl.Text, "Garvora.Text.Body",
                    wrap: hl.Tone == PosSyncHealth.Tone.Bad,
                    selectable: true);
                text.Margin = new Thickness(0, 4, 0, 0);
                healthDetail.Children.Add(Ux.Group(hl.Tag, text, hl.Text));
            }
            // The group's accessible name joins all health lines, including those filtered out
            // while collapsed.
            detail.Children.Add(Ux.Group("pos-sync-health", healthDetail,
                string.Join(" · ", healthLines.Select(h => h.Text))));
        }

        // One summary string, the attention lines followed by the health texts joined by " · ",
        // names both the card and the outer group.
        var brief = string.Join(" · ", lines.Concat(healthLines.Select(h => h.Text)));
        // Warning colours need attention items or a next step with Risk.Attention. Health lines
        // alone under another risk keep the neutral border and surface.
        var warmed = attention is not null || next?.Risk == PosSyncHealth.Risk.Attention;
        var left = ScreenTone.Paint(
            Ux.CardButton(detail, null, brief, () =>
            {
                _expanded = !_expanded;
                Render();
            }),
            warmed ? "Pos.Warning" : "Pos.BorderStrong",
            warmed ? "Pos.WarningSoft" : "Pos.BgSurfaceAlt");
        left.Margin = new Thickness(0);

        var toggle = MoneyUx.Target(Ux.Button(
            _expanded ? PosAppStrings.SyncAttentionLess + " ▴" : PosAppStrings.SyncAttentionMore + " ▾",
            Ux.Id("pos-sync-attention-toggle"),
            () =>
            {
                _expanded = !_expanded;
                Render();
            }, ButtonKind.Quiet));
        toggle.VerticalAlignment = VerticalAlignment.Center;
        toggle.Margin = new Thickness(8, 0, 0, 0);

        col.Children.Add(Ux.Split(left, toggle));

        if (_expanded)
        {
            // The check button needs visible health lines, a reachable cloud and at least one
            // pending entry. It kicks a whole sync rather than retrying one item.
            if (healthLines.Count > 0 && links && health != null
                && health.Pending is { Count: > 0 })
            {
                var check = Ux.Button(
                    SyncAttention.Strings.Retry(session.Text),
                    Ux.Id("pos-sync-health-check"), () => session.Sync.Kick());
                check.Margin = new Thickness(0, 6, 0, 0);
                check.HorizontalAlignment = HorizontalAlignment.Left;
                col.Children.Add(check);
            }
            foreach (var row in attention?.Items ?? [])
                col.Children.Add(Row(row));
        }

        var stack = new Border { Child = col, Padding = new Thickness(12, 8, 12, 8) };
        stack.SetResourceReference(Border.BackgroundProperty, "Pos.BgSurface");
        Content = Ux.Group("pos-sync-attention", stack, brief);
    }

    private UIElement Row(SyncAttentionItem item)
    {
        var session = _shell.Session;
        var label = Ux.Text(item.Text);
        label.VerticalAlignment = VerticalAlignment.Center;

        // Discard is the one destructive action; a second deliberate tap confirms it.
        if (item.Action == SyncAttentionAction.Discard && _confirmDiscard == item.Item.OperationId)
        {
            var keep = Ux.Button(
                SyncAttention.KeepButton(session.Text), null, () =>
                {
                    _confirmDiscard = null;
                    Render();
                });
            var discard = Ux.Button(
                SyncAttention.DiscardConfirmButton(session.Text),
                Ux.Id("pos-sync-discard-confirm"),
                () =>
                {
                    // Clears the pending confirmation but does not call Render itself, and the
                    // discard task is not awaited.
                    _confirmDiscard = null;
                    _ = session.SyncDiscardAsync(item.Item);
                }, ButtonKind.Danger);
            var cost = Ux.Text(SyncAttention.DiscardConfirm(item.Item, session.Text));
            cost.Margin = new Thickness(0, 4, 0, 4);
            var confirm = Ux.Column(4, label, cost,
                PosSheet.Actions(keep, discard));
            return Ux.Group("pos-sync-item-" + item.Item.OperationId, confirm, item.Text);
        }

        // Any test id other than retry or ack maps to the discard id.
        var ack = item.ActionTestId switch
        {
            "pos-sync-retry" => Ux.Id("pos-sync-retry"),
            "pos-sync-ack" => Ux.Id("pos-sync-ack"),
            _ => Ux.Id("pos-sync-discard"),
        };
        var action = Ux.Button(item.ActionLabel, ack, () =>
        {
            switch (item.Action)
            {
                case SyncAttentionAction.Retry:
                    _ = session.SyncRetryAsync(item.Item);
                    break;
                case SyncAttentionAction.Acknowledge:
                    _ = session.SyncAcknowledgeAsync(item.Item);
                    break;
                // Discard, and any other action, does not act at once. It marks this operation for
                // confirmation and re-renders, replacing any earlier pending confirmation.
                default:
                    _confirmDiscard = item.Item.OperationId;
                    Render();
                    break;
            }
        }, item.Action == SyncAttentionAction.Discard ? ButtonKind.Quiet : ButtonKind.Normal);

        var row = Ux.Split(label, action);
        row.Margin = new Thickness(0, 6, 0, 0);
        return Ux.Group("pos-sync-item-" + item.Item.OperationId, row, item.Text);
    }
}
