/*
 * Shows a location's hall web links, lets a hall admin edit them, runs designer custom buttons,
 * and merges the workspace design into the screen's command zones and button faces.
 * OpenWebLinksAsync reads the stored link set and shows it as a sheet. Its configure button hands
 * the set to EditWebLinksAsync, and the sheet then loops back to show the saved result.
 * OpenWebLink is the single opening path: both the sheet and the link custom buttons reach it
 * through OpenCustomLinkAsync. DesignNow caches the design state for the current _ui instance, and
 * DesignTargets, CommandsIn, PadSplit, FaceOf and RunCustomButton all read it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Garvora.Orders.Hall;
using DravaTra.App.Session;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Design.Look;
using DravaTra.Host;
using DravaTra.OrderLifecycle;
using DravaTra.Print;
using Garvora.UI;
using Garvora.UI.Controls;
using Garvora.UI.Services;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using WebLinks = DravaTra.Service.WebLinks;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView
{
    /// <summary>
    /// Each pass of the loop reads the set and shows the sheet. Choosing configure runs the editor
    /// and then repeats the pass. Closing the sheet any other way, cancellation, or having no
    /// location returns.
    /// </summary>
    private async Task OpenWebLinksAsync()
    {
        // The UI's location wins over the session's, and with neither there is nothing to read, so
        // no sheet opens.
        string? loc = _ui.Location?.Id ?? Session.CurrentLocation?.Id;
        if (loc is null) return;
        WebLinks.WebLinksTexts t = WebLinks.WebLinksTexts.ForLocale(Session.Locale);
        var repo = new WebLinks.PosWebLinksRepository(Session.Storage, Session.Auth.Sessions);
        // Re-reading on every pass means the sheet shown after the editor reflects what the store
        // now holds, not the edited copy.
        while (true)
        {
            WebLinks.PosWebLinkSet set;
            string? readError = null;
            try { set = await repo.ReadAsync(loc, Session.Life); }
            catch (OperationCanceledException) { return; }
            catch (Exception e) when (e is System.Net.Http.HttpRequestException or IOException or Garvora.Core.Support.GarvoraCoreException)
            {
                // A failed read falls back to the empty set plus a warning banner. Offline or
                // read-failed is chosen from the network state at the moment of the failure.
                set = WebLinks.PosWebLinkSet.Empty; readError = Session.Network.IsOnline() ? t.ReadFailed : t.Offline;
            }
            // Editing needs admin rights, a network and a successful read, so the editor is never
            // seeded from the Empty placeholder used after a failed read.
            bool editable = Session.CanHallAdmin && Session.Network.IsOnline() && readError is null;
            bool configure = false;
            var dialog = new GarvoraDialog
            {
                Title = t.Title, PrimaryText = t.Cancel, ShowSecondary = false,
                PrimaryTestId = Ux.Id("pos-web-links-close"),
            };
            var list = Ux.Column(6);
            if (readError is not null) list.Children.Add(Ux.Banner(readError, BannerTone.Warning, Ux.Id("pos-web-links-error")));
            // The empty-state text appears only after a successful read; after a failure the
            // warning banner stands alone.
            if (set.Links.Count == 0 && readError is null)
            {
                TextBlock empty = Ux.Muted(editable ? t.Empty + " " + t.EmptyEditHint : t.Empty);
                empty.TextWrapping = TextWrapping.Wrap;
                list.Children.Add(Ux.Group("pos-web-links-empty", empty));
            }
            foreach (WebLinks.PosWebLink link in set.Links)
            {
                string host = System.Uri.TryCreate(link.Url, System.UriKind.Absolute, out System.Uri? u) ? u.Host : link.Url;
                StackPanel content = Ux.Column(0, Ux.Text(link.Label, "Garvora.Text.Body", bold: true), Ux.Caption(host));
                // Tapping a link closes the sheet with configure still false, so the loop ends
                // after the link is opened.
                list.Children.Add(Ux.CardButton(content, Ux.Id("pos-web-links-item-" + link.Id), link.Label,
                    () => { dialog.RequestClose(false); OpenWebLink(link, set.Domains, t); }));
            }
            TextBlock hint = Ux.Caption(t.CmdHint); hint.TextWrapping = TextWrapping.Wrap;
            StackPanel body = Ux.Column(8, hint, Ux.Group("pos-web-links-list", list));
            // The configure action only sets the flag and closes. The flag is checked after
            // ShowAsync completes.
            if (editable) body.Children.Add(Ux.Button(t.Configure, Ux.Id("pos-web-links-configure"),
                () => { configure = true; dialog.RequestClose(false); }, ButtonKind.Tonal, fill: true));
            dialog.Content = Scrolled(body, 520);
            await Garvora.UI.Controls.GarvoraDialogs.ShowAsync(this, dialog.TestId("pos-web-links-sheet"));
            if (!configure) return;
            // The editor returns whether it saved or was cancelled, and either way the loop
            // re-reads and shows the sheet again.
            await EditWebLinksAsync(repo, loc, set, t);
        }
    }

    private void OpenWebLink(WebLinks.PosWebLink link, IReadOnlyList<string> domains, WebLinks.WebLinksTexts t)
    {
        // A link that passes this check opens in the browser with an opened flash. If the browser
        // cannot be started, an alert with the URL follows, and it is not awaited.
        if (!WebLinks.PosWebLinks.IsAllowed(link.Url, domains)) { Session.ShowFlash(t.Blocked); return; }   // defence in depth
        if (OpenInBrowser(link.Url)) { Session.ShowFlash(t.Opened); return; }
        _ = GarvoraDialogs.AlertAsync(this, t.Title, WebLinks.WebLinksTexts.Fill(t.OpenFailed, "url", link.Url), "pos-web-links-open-failed");
    }

    /// <summary>
    /// Reasons not listed here fall to the generic invalid-link text.
    /// </summary>
    private string RejectText(WebLinks.PosLinkReject r, WebLinks.WebLinksTexts t) => r switch
    {
        WebLinks.PosLinkReject.NotHttps => t.ErrNotHttps,
        WebLinks.PosLinkReject.Credentials => t.ErrCredentials,
        WebLinks.PosLinkReject.DomainNotAllowed => t.ErrDomain,
        _ => t.ErrInvalid,
    };

    /// <summary>
    /// rows is the editor's model, and fields holds the text boxes Build created, index-aligned
    /// with rows. Read copies typed text back into rows, and it must run before any rebuild or
    /// validation or the edits are lost. The loop re-shows the editor until a save succeeds, or
    /// until it is cancelled or the operation is cancelled.
    /// </summary>
    private async Task EditWebLinksAsync(WebLinks.PosWebLinksRepository repo, string loc, WebLinks.PosWebLinkSet current, WebLinks.WebLinksTexts t)
    {
        var rows = current.Links.Select(l => (id: l.Id, label: l.Label, url: l.Url)).ToList();
        // Allowed domains are edited one per line.
        TextBox domains = Ux.Input(Ux.Id("pos-web-links-domains"), t.DomainsLabel, string.Join("\n", current.Domains));
        domains.AcceptsReturn = true; domains.TextWrapping = TextWrapping.Wrap; domains.MinHeight = 72;
        var linksBox = Ux.Column(6);
        // The error holder is part of the reused body, so a banner set on one attempt is visible
        // when the editor is shown again.
        var error = new ContentControl { IsTabStop = false, Focusable = false };
        var fields = new List<(string id, TextBox label, TextBox url)>();
        void Build()
        {
            // Rebuilding from scratch keeps fields aligned one-to-one with rows.
            linksBox.Children.Clear(); fields.Clear();
            foreach ((string id, string label, string url) in rows)
            {
                TextBox lb = Ux.Input(Ux.Id("pos-web-links-label-" + id), t.LabelHint, label);
                TextBox ub = Ux.Input(Ux.Id("pos-web-links-url-" + id), t.UrlHint, url);
                fields.Add((id, lb, ub));
                // Removing first reads all rows, so typed edits in the other rows survive the
                // rebuild, then drops the row by id.
                StackPanel row = Ux.Column(4, lb, ub, Ux.Button(t.Remove, Ux.Id("pos-web-links-remove-" + id), () => { Read(); rows.RemoveAll(r => r.id == id); Build(); }, ButtonKind.Tonal));
                linksBox.Children.Add(Ux.Group("pos-web-links-row-" + id, row, null));
            }
            linksBox.Children.Add(Ux.Button(t.AddLink, Ux.Id("pos-web-links-add"), () => { Read(); rows.Add((WebLinks.PosPaths.NewItemId(), "", "https://")); Build(); }));
        }
        void Read()
        {
            // The index pairing holds because Build adds exactly one field entry per row, in row
            // order.
            for (int i = 0; i < fields.Count && i < rows.Count; i++)
                rows[i] = (rows[i].id, fields[i].label.Text, fields[i].url.Text);
        }
        Build();
        TextBlock domainsHint = Ux.Caption(t.DomainsHint); domainsHint.TextWrapping = TextWrapping.Wrap;
        // The body is built once and handed to every editor dialog, so the same text boxes keep
        // their contents between attempts.
        StackPanel body = Ux.Column(8,
            Ux.Section(t.DomainsLabel), domainsHint, domains,
            Ux.Section(t.LinksLabel), linksBox, error);
        while (true)
        {
            bool saved = await GarvoraDialogs.ShowAsync(this, new GarvoraDialog
            {
                Title = t.EditTitle, Content = Scrolled(body, 520), PrimaryText = t.Save, SecondaryText = t.Cancel,
                PrimaryTestId = Ux.Id("pos-web-links-save"), SecondaryTestId = Ux.Id("pos-web-links-cancel"),
            }.TestId("pos-web-links-editor"));
            // Cancelling returns without saving, and the caller then re-reads the stored set.
            if (!saved) return;
            Read();
            (IReadOnlyList<string> parsedDomains, IReadOnlyList<string> badDomains) = WebLinks.PosWebLinks.ParseDomainsInput(domains.Text);
            // Only the first unparsable domain is named. Setting bad here makes the row loop below
            // stop before checking any link.
            string? bad = badDomains.Count > 0 ? WebLinks.WebLinksTexts.Fill(t.ErrDomainBad, "domain", badDomains[0]) : null;   // refuse to silently drop
            var list = new List<WebLinks.PosWebLink>();
            foreach ((string id, string label, string url) in rows)
            {
                if (bad is not null) break;
                string l = label.Trim();
                string u = url.Trim();
                if (l.Length == 0 && (u.Length == 0 || u == "https://")) continue;   // untouched ghost row
                if (l.Length == 0) { bad = t.ErrLabel; break; }
                // URLs are checked against the domains parsed from this same edit, not the stored
                // ones, and the first rejected row is reported with its label.
                if (WebLinks.PosWebLinks.Reject(u, parsedDomains) is { } reason) { bad = l + ": " + RejectText(reason, t); break; }
                list.Add(new WebLinks.PosWebLink(id, l, u));
            }
            // On a validation error the editor is shown again with the rows as typed.
            if (bad is not null) { error.Content = Ux.Banner(bad, BannerTone.Error, Ux.Id("pos-web-links-error")); continue; }
            try
            {
                // Links are saved in row order together with the parsed domain list.
                await repo.SaveAsync(loc, new WebLinks.PosWebLinkSet(parsedDomains, list), Session.Life);
                Session.ShowFlash(t.Saved);
                return;
            }
            catch (OperationCanceledException) { return; }
            catch (Exception e) when (e is System.Net.Http.HttpRequestException or IOException or Garvora.Core.Support.GarvoraCoreException or InvalidOperationException)
            {
                // A failed save keeps the editor open with an error banner for another attempt.
                error.Content = Ux.Banner(t.SaveFailed, BannerTone.Error, Ux.Id("pos-web-links-error"));
            }
        }
    }

    /// <summary>Read-only view of the workspace design; null when the tenant has no design (shipped layout, byte for byte).</summary>
    private PosDesignHostState? DesignNow
    {
        get
        {
            // The cache pairs the _ui instance it was computed for with its result and is reused
            // only for that same instance by reference. A null result is cached too, so "no
            // design" is not recomputed.
            if (_designCache is ({ } cached, var view) && ReferenceEquals(cached, _ui)) return view;
            PosDesignHostState? fresh = null;
            if (_ui.View.Workspace.Workspace is { } workspace && workspace.Design is { } design)
            {
                PosDesignHostState? s = PosDesignHostState.Of(design, workspace.Layout, _ui.View.Screen.FormFactor, DesignTargets(), _ui.Location?.BusinessType, DesignListViews, platform: "windows");
                // A design state that reports nothing to apply is treated as no design, so the
                // shipped layout is used.
                if (s is { Any: true }) fresh = s;
            }
            _designCache = (_ui, fresh);
            return fresh;
        }
    }

    /// <summary>The ref map: per kind, id → { live title, offerable }: "dish" (the catalogue), "category" and
    /// "quickSet" tiles; empty without categories. Offerability is the runtime's truth (disabled dishes render refused).</summary>
    private PosButtonTargets DesignTargets()
    {
        // Keys are compared ordinally. Without categories no kind is added at all, so every ref
        // lookup finds nothing.
        var targets = new Dictionary<string, IReadOnlyDictionary<string, PosButtonTarget>>(StringComparer.Ordinal);
        if (_ui.Categories.Count > 0)
        {
            var dish = new Dictionary<string, PosButtonTarget>(StringComparer.Ordinal);
            var cat = new Dictionary<string, PosButtonTarget>(StringComparer.Ordinal);
            foreach (CdnCategory c in _ui.Categories)
            {
                cat.TryAdd(c.Id, new PosButtonTarget(c.Name, true));
                // TryAdd keeps the first entry for a repeated id, so a dish listed in two
                // categories takes its name and offerability from the first.
                foreach (CdnMenuItem i in c.Items) dish.TryAdd(i.Id, new PosButtonTarget(i.Name, !TakingScreen.IsDisabled(i, _ui)));
            }
            targets["dish"] = dish;
            targets["category"] = cat;
            var quick = new Dictionary<string, PosButtonTarget>(StringComparer.Ordinal);
            foreach ((string key, PosQuickTile t) in _ui.View.QuickTiles)
            {
                CdnMenuItem? item = MenuItemById(t.ItemId);
                string title = PosQuickTiles.Title(t, item?.Name ?? "", Ctl.QuickTileNames);
                // An empty tile title falls back to the tile key. A tile is offerable only when
                // its item exists and is not disabled.
                quick[key] = new PosButtonTarget(string.IsNullOrEmpty(title) ? key : title, item is not null && !TakingScreen.IsDisabled(item, _ui));
            }
            targets["quickSet"] = quick;
        }
        return new PosButtonTargets(targets);
    }

    /// <summary>
    /// Linear search over every category's items, returning the first match or null.
    /// </summary>
    private CdnMenuItem? MenuItemById(string id) =>
        _ui.Categories.SelectMany(c => c.Items).FirstOrDefault(i => i.Id == id);

    /// <summary>Command handler for the designer's custom buttons: a custom button id runs here, any other id is left to the screen.</summary>
    private PosCommandHandler CustomButtonCommands() => new(
        ctx => ctx, CustomButtonLabel, id =>
        {
            // Returning false leaves ids that are not custom button ids to the screen's own
            // handling.
            if (!DravaTra.Design.Model.PosCustomButtons.IsId(id)) return false;
            RunCustomButton(id);
            return true;
        },
        CustomButtonUnavailable);

    /// <summary>Runs one designer custom button: a dish ref opens it, a category ref selects it, a quick-set ref
    /// stages it, a link ref opens its web link through the same gate as the hall links. A missing ref flashes a
    /// notice; an unknown button id does nothing.</summary>
    private void RunCustomButton(string id)
    {
        // Having no design or an id without an action record does nothing.
        if (DesignNow?.Actions.GetValueOrDefault(id) is not { } action) return;
        var names = new DravaTra.Design.Texts.PosDesignModeNamesTexts(Session.Text);
        switch (action.Kind)
        {
            case PosButtonActionKind.Dish:
                if (MenuItemById(action.Ref) is { } item) TapItem(item);
                else Session.ShowFlash(names.FlagRefMissingDish);
                break;
            case PosButtonActionKind.Category:
                // The ticket sheet is closed before the category is selected, and only that
                // category is selected, not its subtree.
                CloseTicketSheet(); SelectCategory(action.Ref, subtree: false);
                break;
            case PosButtonActionKind.QuickSet:
                // A quick-set ref must name an existing tile whose item still exists; otherwise
                // the missing-ref notice is flashed.
                if (_ui.View.QuickTiles.TryGetValue(action.Ref, out PosQuickTile t) && MenuItemById(t.ItemId) is { } tileItem) TapQuickTile(tileItem, action.Ref);
                else Session.ShowFlash(names.FlagRefMissingQuickSet);
                break;
            case PosButtonActionKind.Link:
                // Opening the link is not awaited, so the button handler returns at once.
                CloseTicketSheet(); _ = OpenCustomLinkAsync(action.Ref, names);
                break;
        }
    }

    /// <summary>Opens the hall web link a custom button refers to, through the same allow-list check as the hall links.</summary>
    private async System.Threading.Tasks.Task OpenCustomLinkAsync(string linkId, DravaTra.Design.Texts.PosDesignModeNamesTexts names)
    {
        // The link set is read afresh on each press, with no cache, and a read failure is only
        // flashed.
        string? loc = _ui.Location?.Id ?? Session.CurrentLocation?.Id;
        if (loc is null) return;
        WebLinks.WebLinksTexts t = WebLinks.WebLinksTexts.ForLocale(Session.Locale);
        WebLinks.PosWebLinkSet set;
        try { set = await new WebLinks.PosWebLinksRepository(Session.Storage, Session.Auth.Sessions).ReadAsync(loc, Session.Life); }
        catch (OperationCanceledException) { return; }
        catch (Exception e) when (e is System.Net.Http.HttpRequestException or IOException or Garvora.Core.Support.GarvoraCoreException)
        { Session.ShowFlash(Session.Network.IsOnline() ? t.ReadFailed : t.Offline); return; }
        // The lookup uses the set just read, and the link goes through OpenWebLink, so the stored
        // domain allow-list still applies.
        if (set.Links.FirstOrDefault(l => l.Id == linkId) is { } link) OpenWebLink(link, set.Domains, t);
        else Session.ShowFlash(names.FlagRefMissingLink);
    }

    /// <summary>The zone's commands: with a design, its arrangement of the zone (staged from the runtime's own
    /// commands of each zone it draws on), else the runtime's own order. No design → the shipped zone, byte for byte.</summary>
    private IReadOnlyList<PosCommandState> CommandsIn(string zone, PosCommandContext ctx)
    {
        // Without a design the runtime's own zone list is returned unchanged.
        IReadOnlyList<PosCommandState> runtime = PosScreenCommands.Zone(Scr, zone, ctx);
        if (DesignNow is not { } d) return runtime;
        var states = new Dictionary<string, PosCommandState>(StringComparer.Ordinal);
        // The design calls back for each zone it draws from. Every command state seen is
        // collected, the first one winning for a repeated id, and the current zone reuses the
        // runtime list already fetched.
        IReadOnlyList<string> ids = d.Zone(zone, legacy: z =>
        {
            IReadOnlyList<PosCommandState> zoneCommands = z == zone ? runtime : PosScreenCommands.Zone(Scr, z, ctx);
            foreach (PosCommandState c in zoneCommands) states.TryAdd(c.Id, c);
            return [.. zoneCommands.Select(c => c.Id)];
        }, pad: PadGrid);
        // Each id resolves in turn to a collected runtime state, then a custom button record, then
        // the screen's own state lookup, and otherwise a disabled state.
        return [.. ids.Select(id => states.GetValueOrDefault(id)
            ?? (d.Actions.TryGetValue(id, out DravaTra.Design.Look.PosCustomButtonAction? action)
                // a custom button's enabled state comes from its record
                ? new PosCommandState(id, action.Enabled)
                : PosScreenCommands.State(id, ctx) ?? new PosCommandState(id, false)))];
    }

    /// <summary>The function pad's grid size; null without a pad.</summary>
    private (int cols, int rows)? PadGrid => Scr.Pad is { } p ? (p.Cols, p.Rows) : null;

    /// <summary>The function pad's command ids split by the design; null without a design.</summary>
    private PosDesignPadSplit? PadSplit(PosCommandContext ctx) => DesignNow is { } d
        ? d.PadSplit([.. PosScreenCommands.Zone(Scr, "functionPad", ctx).Select(c => c.Id)], PadGrid) : null;

    /// <summary>The look input: the theme's touch flag, the screen's dips per mm, its size class and the theme's large flag.</summary>
    private DravaTra.Design.Look.PosLookInput LookInput => new(_shell.Window.AppTheme.Touch, Session.ScreenDipPerMm, Session.ScreenSize.Class, _shell.Window.AppTheme.Large);

    /// <summary>The face a command button takes under the design: a custom button's own face, else the command's
    /// look with its label text (glyph split off); null without a design or for an unknown custom button id.</summary>
    private DravaTra.Design.Look.PosCommandFace? FaceOf(string id, string zone)
    {
        // Without a design no face is produced and the caller keeps the default look.
        if (DesignNow is not { } d) return null;
        if (DravaTra.Design.Model.PosCustomButtons.IsId(id))
            // custom buttons: the button's own face under the same look input; null for an unknown id (staged against a deleted record)
            return d.Actions.TryGetValue(id, out DravaTra.Design.Look.PosCustomButtonAction? action)
                ? DravaTra.Design.Look.PosCustomButtonActions.Face(d.Design, action, zone, LookInput)
                : null;
        (_, string text) = PosDesignHost.SplitGlyph(CommandLabel(id));
        // Only the label text is passed to the look; the glyph split off above is discarded.
        return DravaTra.Design.Look.PosCommandLook.Face(d.Design, id, zone, text, LookInput);
    }
}
