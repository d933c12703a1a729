/*
 * Builds two modal dialogs for the order-taking screen: a kitchen pause control and a list of
 * recent incoming calls. In each, a local View() function rebuilds the whole dialog body into one
 * ContentControl host whenever state captured by its closure changes. The pause dialog reads the
 * cached state from KpClient.Last, sends one of five presets through KpClient.SetAsync, and either
 * closes with a flash message or shows the outcome as a banner. The caller dialog loads calls
 * through LcClient.LiveAsync and shows them as candidate rows. It looks up caller identities in
 * the background, once per phone, and opens a ticket through StartCallerTicketAsync. Both dialogs
 * first pass Session.RequireObserver, and both may call QueueRender so the surrounding screen is
 * redrawn.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using DravaTra.Service.KitchenPause;
using DravaTra.Service.LastCaller;
using DravaTra.Taking;

using DravaTra.App.Ui;
using Garvora.UI.Controls;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView
{
    // ── KP — השהיית מערכת ───────────────────────────────────────────


    /// <summary>הדיאלוג. ארבע פעולות — <b>ללא אימות שני</b>, במכוון.</summary>
    private void CtaKitchenPause()
    {
        // If the session check fails, no dialog is created at all.
        if (!Session.RequireObserver("KitchenPause")) return;
        Modal(new GarvoraDialog(t.KitchenPause.DialogTitle) { CancelText = t.Close }, dialog =>
        {
            // Shadows the outer t with the kitchen-pause text group, so the outer texts are
            // reached through this.t.
            var t = this.t.KitchenPause;
            // Captured once, so every request and state lookup targets the location that was
            // active when the dialog opened.
            string loc = Session.ActiveLocationId!;
            var host = new System.Windows.Controls.ContentControl();
            string? note = null;
            BannerTone noteTone = BannerTone.Error;
            // While a request is in flight, busy is true; ApplyAsync ignores new calls and View
            // renders every action button disabled.
            var busy = false;
            // The default extra is the first listed option; First() throws if BusyExtraOptions is
            // empty.
            var busyExtra = KitchenPauseLogic.BusyExtraOptions.First();
            // One TextBox lives for the whole dialog, so text typed into it survives every rebuild
            // of the body.
            var reason = new TextBox();

            dialog.Content = host;
            host.Content = View();

            async Task ApplyAsync(KitchenPauseLogic.Preset preset)
            {
                // A second click during a request returns here, so presets never overlap.
                if (busy) return;
                busy = true;
                note = t.Applying; noteTone = BannerTone.Info;
                // Rebuilds right away so the Applying banner shows and the buttons are disabled
                // before the await.
                host.Content = View();

                PauseOutcome outcome;
                try
                {
                    // The body combines the location, the preset, the local time, the chosen extra
                    // minutes and the current reason text. The call itself gets UTC now and
                    // Session.Life.
                    outcome = await KpClient.SetAsync(
                        KitchenPauseLogic.Body(
                            loc, preset, DateTimeOffset.Now, busyExtra, reason.Text),
                        DateTimeOffset.UtcNow,
                        Session.Life);
                }
                catch (OperationCanceledException) { return; }   // בוטל — אין מה להציג
                catch (Exception ex) when (ex is HttpRequestException or IOException)
                { outcome = new PauseOutcome.Unavailable(ex.Message); }
                finally { busy = false; }

                // Runs for every outcome except cancellation, which has already returned, so the
                // screen is redrawn whether the change succeeded or not.
                QueueRender();
                switch (outcome)
                {
                    case PauseOutcome.Done:
                        // Resume gets its own flash text; every other preset shares the Applied
                        // text.
                        Session.ShowFlash(preset == KitchenPauseLogic.Preset.Resume
                            ? t.Resumed : t.Applied);
                        // Closes with a true result, so the rebuild at the end of the method is
                        // skipped.
                        dialog.RequestClose(true);
                        return;
                    case PauseOutcome.Rejected rej:
                        // 403 או הקוד forbidden — הרשאה חסרה; כל דחייה אחרת מוצגת עם הקוד.
                        (note, noteTone) = (rej.Status == 403 || rej.Code == "forbidden")
                            ? (t.Forbidden, BannerTone.Warning)
                            : ($"{t.SaveFailed} ({rej.Code})", BannerTone.Error);
                        break;
                    // Covers Unavailable outcomes, including ones built from caught network or IO
                    // exceptions, and any other unmatched outcome.
                    default:
                        (note, noteTone) = ($"{t.SaveFailed} — {t.Offline}", BannerTone.Error);
                        break;
                }
                // busy was already reset in finally, so this rebuild shows the note with the
                // buttons enabled again.
                host.Content = View();
            }

            System.Windows.UIElement View()
            {
                var now = DateTimeOffset.UtcNow;
                var st = KpClient.Last(loc)?.State;
                // Whether a pause is active depends on the cached state and the current UTC time;
                // st is null when nothing is cached for the location.
                var active = KitchenPauseLogic.Active(st, now);

                var hint = Ux.Caption(t.Hint);
                hint.TextWrapping = TextWrapping.Wrap;
                var body = Ux.Column(8, hint);
                // A note exists only after an attempt has started, so a freshly opened dialog
                // shows no banner.
                if (note != null) body.Children.Add(Ux.Banner(note, noteTone, Ux.Id("pos-kitchen-pause-note")));

                // An active pause shows its state text in an error-tone banner; otherwise a muted
                // open-state text is shown.
                body.Children.Add(active
                    ? Ux.Banner(KpStateText(st), BannerTone.Error, Ux.Id("pos-kitchen-pause-state"))
                    : Ux.Group("pos-kitchen-pause-state", Ux.Muted(t.StateOpen), t.StateOpen));

                // The resume button exists only while a pause is active.
                if (active) body.Children.Add(Ux.Wide(
                    Ux.Button("▶ " + t.Resume, Ux.Id("pos-kitchen-pause-resume"),
                        () => _ = ApplyAsync(KitchenPauseLogic.Preset.Resume), ButtonKind.Primary, !busy)));

                // `reason` יחיד לדיאלוג: מנתקים אותו מההורה הקודם לפני ההוספה לעמודה החדשה.
                if (reason.Parent is Panel parent) parent.Children.Remove(reason);
                body.Children.Add(Ux.Labeled(t.Reason, reason));

                body.Children.Add(Ux.Caption(t.BusyExtra));
                var extra = Ux.Wrap();
                // One chip per extra-minute option, with the chosen value highlighted; choosing
                // one rebuilds the view so the busy button label shows the new minutes. m copies
                // min for the click handler.
                foreach (var min in KitchenPauseLogic.BusyExtraOptions)
                { var m = min; extra.Children.Add(Ux.Chip("+" + min + "′", busyExtra == m,
                    Ux.Id($"pos-kitchen-pause-busy-extra-{min}"), () => { busyExtra = m; host.Content = View(); })); }
                body.Children.Add(Ux.Group("pos-kitchen-pause-busy-extra", extra, t.BusyExtra));

                // רשת אחידה 2×2 לכפתורי ההשהיה.
                var grid = new UniformGrid2(2);
                // The busy label fills the n placeholder with the chosen extra, formatted in the
                // current culture; for example, choosing the chip for 10 puts 10 into BusyPlus.
                grid.Add(Ux.Button(
                    KitchenPauseTexts.Fill(t.BusyPlus, "n", busyExtra.ToString(System.Globalization.CultureInfo.CurrentCulture)),
                    Ux.Id("pos-kitchen-pause-busy"),
                    () => _ = ApplyAsync(KitchenPauseLogic.Preset.Busy), ButtonKind.Tonal, !busy));
                // The 30, 60 and end-of-day presets share the Danger style and are placed after
                // the busy button in the two-column grid.
                grid.Add(Ux.Button(t.P30, Ux.Id("pos-kitchen-pause-30"), () => _ = ApplyAsync(KitchenPauseLogic.Preset.P30), ButtonKind.Danger, !busy));
                grid.Add(Ux.Button(t.P60, Ux.Id("pos-kitchen-pause-60"), () => _ = ApplyAsync(KitchenPauseLogic.Preset.P60), ButtonKind.Danger, !busy));
                grid.Add(Ux.Button(t.EndOfDay, Ux.Id("pos-kitchen-pause-eod"), () => _ = ApplyAsync(KitchenPauseLogic.Preset.EndOfDay), ButtonKind.Danger, !busy));
                body.Children.Add(grid.Panel);
                return body;
            }
        });
    }

    // ── המתקשר האחרון ───────────────────────────────────────────────

    /// <summary>‚המתקשר האחרון" — השיחות הנכנסות האחרונות, ופתיחת הזמנה
    /// ישירות משיחה.</summary>
    private void CtaPosCaller()
    {
        // As with the pause dialog, a failed check means nothing opens.
        if (!Session.RequireObserver("Caller")) return;
        Modal(new GarvoraDialog(t.Caller.DialogTitle) { CancelText = t.Close }, dialog =>
        {
            var t = this.t.Caller;
            string loc = Session.ActiveLocationId!;
            string owner = Session.CurrentOwner!;
            // The allowed ticket modes decide the intro text and which open buttons each row gets.
            IReadOnlyList<CallerTicketMode> modes = Session.CallerModes;
            var host = new System.Windows.Controls.ContentControl();
            // asked holds phones whose lookup has started, while identities gets an entry only
            // when a reply arrives. A phone can therefore be in asked but not in identities while
            // its lookup is running.
            var asked = new HashSet<string>(); // טלפון שאילתנו זהות עליו פעם — לא שוב בכל ריענון
            var identities = new Dictionary<string, CallerIdentity?>();
            IReadOnlyList<CallerCall> calls = Array.Empty<CallerCall>();
            // View branches on these four strings; any value other than loading, error or none
            // renders the list.
            var state = "loading"; // loading | ready | none | error
            var pending = false;
            var alive = true;

            // טעינה ראשונה מיד, ורענון נוסף בהצגת הדיאלוג.
            dialog.Content = host;
            host.Content = View();
            // The first load starts before the dialog is shown. The Shown handler fires a second
            // load with first false, so if that one fails it leaves the current state as it is.
            _ = RefreshAsync(first: true);
            dialog.Shown += (_, _) => _ = RefreshAsync(first: false);

            async Task RefreshAsync(bool first)
            {
                var res = await LcClient.LiveAsync(owner, loc, Session.Life);
                // When alive is false, the result is dropped without touching state or the view.
                if (!alive) return;

                switch (res)
                {
                    case CallerLiveOutcome.Done d:
                        calls = d.Calls;
                        state = "ready";
                        // The shared no-journal flag is cleared only when it names this location,
                        // so a flag set for another location stays.
                        if (_lcNoJournalLocation == loc)
                        {
                            _lcNoJournalLocation = null; // היומן זמין — הפס יורד
                            QueueRender();
                        }
                        break;
                    case CallerLiveOutcome.NoJournal:
                        state = "none";
                        // The shared field marks this location as lacking a call journal, and
                        // QueueRender asks for the screen to be redrawn.
                        _lcNoJournalLocation = loc; // אין יומן שיחות למיקום — פס אזהרה במסך
                        QueueRender();
                        break;
                    default: // Unavailable/כשל-HTTP: אל תבהיל על-טעות-תקשורת זמנית
                        // Only a failed first load shows the error. A later failure keeps the
                        // previous list and state.
                        if (first) state = "error";
                        break;
                }
                host.Content = View();
            }

            // זהות ברקע לטלפונים שטרם נבדקו — פעם אחת לכל טלפון.
            void ProbeIdentities(IReadOnlyList<CallerCandidate> rows)
            {
                foreach (var c in rows)
                {
                    // HashSet.Add returns false for a phone seen before, so each phone is looked
                    // up at most once per dialog.
                    if (!asked.Add(c.Phone)) continue; // טלפון נבדק פעם אחת; לא שוב בכל ריענון
                    var phone = c.Phone;
                    // Started with Task.Run and not awaited; the view updates itself when the
                    // reply arrives.
                    System.Threading.Tasks.Task.Run(async () =>
                    {
                        var ident = await LcClient.IdentityAsync(owner, phone, Session.Life);
                        // The dictionary write and the rebuild are sent to the UI thread, where
                        // View reads identities. A null reply is stored too, which View reads as a
                        // first call.
                        await Dispatcher.InvokeAsync(() =>
                        {
                            identities[phone] = ident;
                            if (alive) host.Content = View();
                        }).Task;
                    });
                }
            }

            async Task DoCallerAsync(CallerCandidate c, CallerTicketMode mode, string? name)
            {
                // pending stops a second ticket from starting and disables every open button
                // during the attempt.
                if (pending) return;
                pending = true;
                host.Content = View();
                // Closes only when StartCallerTicketAsync returns true. finally resets pending and
                // rebuilds even if the call throws.
                try { if (await StartCallerTicketAsync(c, mode, name)) dialog.RequestClose(true); }
                finally { pending = false; if (alive) host.Content = View(); }
            }

            System.Windows.UIElement View()
            {
                var now = DateTimeOffset.UtcNow;
                var intro = Ux.Caption(
                    modes.Contains(CallerTicketMode.Delivery) ? t.Intro : t.PcIntro);
                intro.TextWrapping = TextWrapping.Wrap;
                var body = Ux.Column(8, intro);
                // Loading, error and none return early, so candidates are built and identities
                // probed only in the ready state.
                switch (state)
                {
                    case "loading":
                        body.Children.Add(Ux.Group("pos-caller-loading", Ux.Muted(t.Loading), t.Loading));
                        return body;
                    case "error":
                        body.Children.Add(Ux.Banner(t.LoadFailed, BannerTone.Error, Ux.Id("pos-caller-error")));
                        body.Children.Add(Ux.Button(t.Retry, Ux.Id("pos-caller-retry"),
                            () => { state = "loading"; host.Content = View(); _ = RefreshAsync(first: true); }, ButtonKind.Tonal));
                        return body;
                    case "none":
                        body.Children.Add(Ux.Banner(t.NoJournal, BannerTone.Warning, Ux.Id("pos-caller-no-journal")));
                        return body;
                }
                // Candidates are computed on each render from the stored calls, the current time
                // and the fixed arguments 6 and null.
                var rows = PosCaller.Candidates(calls, now, 6, null);
                if (rows.Count == 0)
                {
                    var muted = Ux.Muted(t.Empty);
                    muted.TextWrapping = TextWrapping.Wrap;
                    body.Children.Add(Ux.Group("pos-caller-empty", muted, t.Empty));
                    return body;
                }
                // Called on every render; phones already in asked are skipped, so only new phones
                // start a lookup.
                ProbeIdentities(rows);
                var list = Ux.Column(6);
                foreach (var c in rows)
                {
                    identities.TryGetValue(c.Phone, out var ident);
                    // True once a reply has been stored, even a null one; this separates "no
                    // record" from "not yet answered".
                    var asked1 = identities.ContainsKey(c.Phone); // נשאלה זהות?
                    // A blank or whitespace name counts as no name, so the masked phone is shown
                    // instead.
                    var name = string.IsNullOrWhiteSpace(ident?.Name) ? null : ident!.Name;
                    var min = PosCaller.MinutesAgo(c.StartedAt, now);
                    var meta = new List<string>();
                    // Elapsed time is shown only for calls that have ended; when MinutesAgo gives
                    // less than 1, JustNow replaces the minute count.
                    if (!c.Active) meta.Add(min < 1 ? t.JustNow
                        : LastCallerTexts.Fill(t.MinutesAgo, "n", min.ToString(System.Globalization.CultureInfo.CurrentCulture)));
                    var line = c.Line;
                    if (line != null) meta.Add(LastCallerTexts.Fill(t.Line, "line", line));
                    // An order count appears only when the identity has orders. FirstCall appears
                    // only after a null reply, so a known caller with zero orders gets neither.
                    if (ident != null && ident.TotalOrders > 0) meta.Add(LastCallerTexts.Fill(t.OrdersCount, "n", ident.TotalOrders.ToString(System.Globalization.CultureInfo.CurrentCulture)));
                    else if (asked1 && ident == null) meta.Add(t.FirstCall);
                    var claimed = c.ClaimedByName;
                    if (claimed != null) meta.Add(LastCallerTexts.Fill(t.TakenBy, "name", claimed));

                    var top = Ux.Column(0,
                        Ux.Text(name ?? PosCustomer.Mask(c.Phone), "Garvora.Text.Body", null, bold: true, wrap: true));
                    if (name != null) top.Children.Add(Ux.Caption(PosCustomer.Mask(c.Phone)));
                    if (meta.Count > 0) top.Children.Add(Ux.Caption(string.Join(" · ", meta)));
                    System.Windows.UIElement line1 = top;
                    // A live call shows the Live badge even if it is also ordered; only calls that
                    // are not live show Ordered.
                    if (c.Active || c.Ordered)
                        line1 = Ux.Split(top, Ux.Banner(c.Active ? t.Live : t.Ordered,
                            c.Active ? BannerTone.Info : BannerTone.Success, Ux.Id(c.Active ? "pos-caller-live" : "pos-caller-ordered")));

                    var col = Ux.Column(4, line1);
                    // Calls that already have an order get no open buttons.
                    if (!c.Ordered)
                    {
                        // כפתור לכל מצב פתיחה; הראשון ראשי.
                        var btns = new List<System.Windows.UIElement>();
                        for (var i = 0; i < modes.Count; i++)
                        {
                            var mode = modes[i];
                            var cand = c; // עותק לכל closure
                            // Any mode other than PickupFor or Delivery is offered as attach.
                            var (text, id) = mode switch
                            {
                                CallerTicketMode.PickupFor => (t.ModePickup, "pos-caller-pickup"),
                                CallerTicketMode.Delivery => (t.ModeDelivery, "pos-caller-delivery"),
                                _ => (t.ModeAttach, "pos-caller-attach"),
                        };
                            // The handler captures this row's candidate, this mode and the
                            // resolved name. The first mode's button is Primary and the rest are
                            // Tonal.
                            var b = Ux.Button(text, Ux.Id(id), () => _ = DoCallerAsync(cand, mode, name),
                                i == 0 ? ButtonKind.Primary : ButtonKind.Tonal, !pending);
                            // Every button after the first gets a left margin.
                            if (i > 0) b.Margin = new Thickness(6, 0, 0, 0);
                            btns.Add(b);
                        }
                        col.Children.Add(Ux.Row(btns.ToArray()));
                    }
                    // Each row group is labelled with the caller's name or, failing that, the
                    // masked phone.
                    list.Children.Add(Ux.Group("pos-caller-row", col, name ?? PosCustomer.Mask(c.Phone)));
                }
                body.Children.Add(Ux.Group("pos-caller-list", list));
                return body;
            }
        });
    }
    }
