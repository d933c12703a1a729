/*
 * Shows a dialog for one location's ad screens: the location's pause state, each monitor's status
 * and slide count, and the items taken off the screens, with buttons to change them. Some buttons
 * send their change right away through run, which posts the ops, replaces the captured state and
 * rebuilds the content. Others record an action, close the dialog, and leave the switch after the
 * dialog's result to send the op. When the server answers forbidden, the view switches to
 * read-only and hides every change button on later builds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DravaTra.App.Ui;
using DravaTra.Service.AdScreen;
using Garvora.UI;
using Garvora.UI.Controls;
using BannerTone = DravaTra.App.Ui.BannerTone;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView : UserControl
{
    private async Task ShowAdConsole(ContentControl host, AdScreenClient client, string loc,
        AdScreenState state, AdScreenTexts t, string? note, BannerTone noteTone, Dictionary<string, string> items)
    {
        // State shared by build, run and the deferred switch: busy drops overlapping runs, and
        // action with target records which change a closing button asked for.
        bool busy = false;
        var action = default(AdAction);
        var target = (AdMonitorView?)null;
        // Assigned only after build() first runs. The button lambdas read it only when clicked,
        // which is after the assignment.
        GarvoraDialog dialog = null!;

        UIElement build()
        {
            // One timestamp per build, so every pause and exclusion check in this render agrees on
            // whether it is still active.
            DateTimeOffset now0 = DateTimeOffset.UtcNow;
            var root = Ux.Column(8);
            TextBlock hint = Ux.Caption(t.CommandHint);
            hint.TextWrapping = TextWrapping.Wrap;
            root.Children.Add(hint);
            if (note is not null) root.Children.Add(Ux.Banner(note, noteTone, Ux.Id("pos-ad-screen-note")));
            // Read on each build, so a forbidden reply from run puts the next render into
            // read-only mode.
            bool reader = _adForbidden;

            // A location pause with an end time shows that time. A pause with no end time shows
            // the plain paused text. Otherwise the location shows as playing.
            string statusLabel = state.LocationPaused(now0)
                ? state.LocationPause.Until is { } lu
                    ? AdScreenTexts.Fill(t.LocationPausedUntil, "time", Clock(lu))
                    : t.LocationPaused
                : t.StatusPlaying;

            var locationHead = Ux.Column(0, Ux.Text(t.LocationLabel, "Garvora.Text.Body", null, true, true), Ux.Caption(statusLabel));
            // No button appears when there are no monitors or in read-only mode. Resume sends its
            // op at once, while Pause closes the dialog and is sent by the switch below.
            var locationAction = state.Monitors.Count == 0 || reader ? null : state.LocationPaused(now0)
                ? Ux.Button(t.ResumeAll, Ux.Id("pos-ad-screen-resume-all"), () => run(new[] { AdScreenLogic.ResumeLocationOp() }), ButtonKind.Tonal, true)
                : Ux.Button(t.Pause, Ux.Id("pos-ad-screen-pause-all"), () => { action = AdAction.PauseAll; dialog.RequestClose(false); }, ButtonKind.Tonal, true);
            root.Children.Add(Ux.Group("pos-ad-screen-location",
                locationAction is { } act ? Ux.Split(locationHead, act) : locationHead, t.LocationLabel));

            if (state.Monitors.Count == 0)
                root.Children.Add(Ux.Group("pos-ad-screen-empty", Ux.Muted(t.NoScreens), null));

            var monitors = Ux.Column(6);
            foreach (AdMonitorView m in state.Monitors)
            {
                // A paused monitor shows its end time only when its own pause is active and has an
                // Until value. Otherwise it gets the generic paused text.
                string status = state.StatusOf(m, now0) switch
                {
                    AdMonitorStatus.Paused => AdScreenState.Active(m.Pause, now0) && m.Pause.Until is { } mu
                        ? AdScreenTexts.Fill(t.StatusPausedUntil, "time", Clock(mu))
                        : t.StatusPaused,
                    AdMonitorStatus.Off => t.StatusOff,
                    _ => t.StatusPlaying,
                };
                var head = Ux.Column(0, Ux.Text(m.Name, "Garvora.Text.Body", null, true, true),
                    Ux.Caption(status + " · " + AdScreenTexts.Fill(t.Slides, "n", m.Slides.ToString(CultureInfo.CurrentCulture))));
                // The per-monitor Pause button passes m.Enabled where the other buttons pass true.
                // The toggle sends the inverse of the current Enabled flag.
                UIElement view = reader ? head : Ux.Split(head, Ux.Row(new UIElement[]
                {
                    AdScreenState.Active(m.Pause, now0)
                        ? Ux.Button(t.Resume, Ux.Id("pos-ad-screen-resume"), () => run(new[] { AdScreenLogic.ResumeOp(m.Id) }), ButtonKind.Tonal, true)
                        : Ux.Button(t.Pause, Ux.Id("pos-ad-screen-pause"), () => { action = AdAction.PauseScreen; target = m; dialog.RequestClose(false); }, ButtonKind.Tonal, m.Enabled),
                    Ux.Button(m.Enabled ? t.ShowOff : t.ShowOn, Ux.Id("pos-ad-screen-toggle"),
                              () => run(new[] { AdScreenLogic.SetEnabledOp(m.Id, !m.Enabled) }), ButtonKind.Quiet, true),
                }));
                monitors.Children.Add(Ux.Group("pos-ad-screen-monitor", view, m.Name));
            }
            if (state.Monitors.Count > 0) root.Children.Add(Ux.Group("pos-ad-screen-monitors", monitors, null));

            var excluded = state.LiveExclusions(now0);
            root.Children.Add(Ux.Section(AdScreenTexts.Fill(t.TakenOff, "n", excluded.Count.ToString(CultureInfo.CurrentCulture))));
            var listed = Ux.Column(4);
            if (excluded.Count == 0) listed.Children.Add(Ux.Muted(t.IncludeEmpty));
            foreach (AdExclusion e in excluded)
            {
                // Items missing from the lookup show the deleted-item text. An exclusion with no
                // monitor applies to all screens, and one whose monitor is no longer listed falls
                // back to the generic screen label.
                string name = items.TryGetValue(e.ItemId, out string? s) ? s : t.DeletedItem;
                string which = e.MonitorId is null ? t.AllScreens
                    : state.Monitors.FirstOrDefault(x => x.Id == e.MonitorId)?.Name ?? t.ScreenLabel;
                string until = e.Until is { } u ? AdScreenTexts.Fill(t.UntilTime, "time", Clock(u)) : t.UntilManual;
                var label = Ux.Column(0, Ux.Text(name, "Garvora.Text.Body", null, true, true),
                    Ux.Caption(which + " · " + until));
                // The include lambda captures this local, so each button sends its own exclusion's
                // item and monitor ids.
                AdExclusion ex = e;
                listed.Children.Add(Ux.Group("pos-ad-screen-excluded",
                    reader ? label : Ux.Split(label, Ux.Button(t.IncludeOne, Ux.Id("pos-ad-screen-include"),
                        () => run(new[] { AdScreenLogic.IncludeOp(ex.ItemId, ex.MonitorId) }), ButtonKind.Quiet, true)),
                    name));
            }
            root.Children.Add(Ux.Group("pos-ad-screen-excluded-list", listed, null));

            if (!reader && state.Monitors.Count > 0)
                root.Children.Add(Ux.Button(t.RemoveItem, Ux.Id("pos-ad-screen-exclude"),
                    () => { action = AdAction.Exclude; dialog.RequestClose(false); }, ButtonKind.Tonal, true));

            if (reader) root.Children.Add(Ux.Banner(t.ReadOnly, BannerTone.Info, Ux.Id("pos-ad-screen-readonly")));

            foreach (string line in new[] { t.Delivery, t.UrgentHint, t.OpenOnSiteHint })
            {
                TextBlock tb = Ux.Caption(line);
                tb.TextWrapping = TextWrapping.Wrap;
                root.Children.Add(tb);
            }
            root.Children.Add(Ux.Button(t.OpenOnSite, Ux.Id("pos-ad-screen-open-site"),
                () => OpenAdQuickOnSiteAsync(loc, t), ButtonKind.Quiet, true));
            return root;
        }

        // Sends the ops for this location, then swaps in the returned state and a result banner
        // before rebuilding. While a call is in flight, further clicks are ignored.
        async Task run(params JsonObject[] ops)
        {
            if (busy) return;
            busy = true;
            AdOpsOutcome outcome;
            try
            {
                (outcome, AdScreenState next) = await client.RunAsync(loc, state, ops, Session.Life);
                state = next;
            }
            catch (OperationCanceledException) { return; }
            catch (Exception ex) when (ex is HttpRequestException or IOException or TaskCanceledException)
            {
                // Network and IO failures become an Unavailable outcome, so they show the
                // unavailable banner instead of propagating.
                outcome = new AdOpsOutcome.Unavailable(ex.Message);
            }
            finally { busy = false; }

            (string msg, BannerTone tone) = outcome switch
            {
                AdOpsOutcome.Done => (t.Done, BannerTone.Success),
                AdOpsOutcome.Rejected { Code: "forbidden" } or AdOpsOutcome.Rejected { Status: 403 } => (t.ReadOnly, BannerTone.Warning),
                AdOpsOutcome.Rejected rej => ($"{t.SaveFailed} ({rej.Code})", BannerTone.Error),
                _ => (t.Unavailable, BannerTone.Error),
            };
            // Written into the captured parameters so that build() shows this banner on the
            // rebuild below.
            note = msg; noteTone = tone;
            // A rejection with code forbidden or status 403 marks ad control as forbidden, so this
            // and later builds render read-only, and QueueRender asks for a refresh.
            if (outcome is AdOpsOutcome.Rejected { Code: "forbidden" } or AdOpsOutcome.Rejected { Status: 403 })
            {
                _adForbidden = true;
                QueueRender();
            }
            // Once the dialog has closed, as after a deferred action, the rebuilt console goes
            // into the host instead of the dead dialog.
            if (dialog.ResultTask.IsCompleted) host.Content = build();
            else dialog.Content = build();
        }

        dialog = new GarvoraDialog
        {
            Title = t.Title,
            Message = t.Notice,
            Content = build(),
            PrimaryText = PosAppText.AdScreenCommandClose,
            SecondaryText = PosAppText.AdScreenCommandRefresh,
            StartupFocus = StartupFocusKind.None,
            SuppressDuplicateAccessibleContent = true,
        }.With(d => d.ResetPrimaryActionRole());

        dialog.Show();
        // Either dialog button completes this. A change is sent afterwards only if a closing
        // button set action.
        await dialog.ResultTask;

        switch (action)
        {
            case AdAction.PauseAll:
                // A closed-by-button pause is sent as an indefinite pause (Forever, no end time)
                // stamped with the current time.
                await run(AdScreenLogic.PauseLocationOp(AdPauseKind.Forever, null, DateTimeOffset.UtcNow));
                break;
            case AdAction.PauseScreen when target is not null:
                await run(AdScreenLogic.PauseOp(target.Id, AdPauseKind.Forever, null, DateTimeOffset.UtcNow));
                break;
            case AdAction.Exclude:
                // The exclude op is sent with null for both arguments.
                await run(AdScreenLogic.ExcludeOp(null, null, DateTimeOffset.UtcNow));
                break;
        }
    }
}
