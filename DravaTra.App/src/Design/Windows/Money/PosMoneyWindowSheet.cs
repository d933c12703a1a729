using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Garvora.Orders.Logic;
using DravaTra.App.Design.Blocks;
using DravaTra.App.Design.Commands;
using DravaTra.App.Screens;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Design.Look;
using DravaTra.Design.Model;
using DravaTra.Design.Session;
using DravaTra.Money;
using DravaTra.Taking;

namespace DravaTra.App.Design.Windows.Money;

/// <summary>
/// <b>PosMoneyWindowSheet</b> — the design mode of a money service window. Every change is an <c>op</c> staged through the design
/// session; this sheet owns the look panel of each element itself. See <see cref="PosMoneyWindowIds"/>.
///
/// The toggle and the up/down buttons are its whole interaction, usable from the keyboard (Alt+arrows on a row's toggle). A change does not
/// close the sheet; the sheet re-renders and the last changed row gets its focus back.
/// </summary>
public sealed class PosMoneyWindowSheet : UserControl, IPosSheet
{
    private readonly PosDesignEditor _ed;
    private readonly string _window;
    private readonly StackPanel _col;
    // The last element the admin moved or chose — its row gets the focus back after a render.
    // `_open` is the element whose look panel is on show; a render rebuilds the controls, so it is remembered by id too.
    private string? _selected;
    private string? _open;
    // The mark appended to the note of every staged change.
    private const string Toast = "✓";

    private PosShell Shell => _ed.Shell;
    /// <summary>
    /// Built fresh on each read so a render picks up the current theme, touch mode and screen size.
    /// </summary>
    private PosLookInput Input => new(Shell.Window.AppTheme.Touch, Shell.Session.ScreenDipPerMm, Shell.Session.ScreenSize.Class, Shell.Window.AppTheme.Large);

    private PosWindowDesign Draft()
    {
        PosDesignSession? s = Shell.Design.Session;
        // A missing or closed session renders against an empty design rather than failing. The
        // "base" part is passed as null, and any other starting part is passed by name.
        return s is null || s.Closed ? PosWindowDesign.None : PosWindowDesign.Of(s.Current, s.Start.Part == "base" ? null : s.Start.Part);
    }

    /// <summary>The money service window under design, in a sheet like every other.</summary>
    public PosMoneyWindowSheet(PosDesignEditor ed, string window)
    {
        _ed = ed;
        _window = window;
        _col = new StackPanel();
        string title = ed.Names.WindowName(window) ?? window;
        Content = PosSheet.Frame(title, new ScrollViewer { Content = _col, VerticalScrollBarVisibility = ScrollBarVisibility.Auto }, () => ed.Shell.Close(this), "pos-dm-window-sheet");
        Render();
        // Every later design change re-runs Render, which rebuilds the whole sheet.
        PosDesignBlockSheets.Live(this, ed, Render);
        // Preview, so Alt+arrows are seen before the focused chip handles the keys.
        PreviewKeyDown += OnKey;
    }

    /// <summary>Rebuilds the buttons from the model — after an edit and after a look change.</summary>
    private void Render()
    {
        // Every render starts from nothing, so row state survives only through _selected and
        // _open.
        _col.Children.Clear();
        PosDesignEditRules r = _ed.Rules;
        // Without edit rules the sheet stays empty.
        if (r is null) return;
        PosWindowDesign wd = Draft();
        // sample rows over each zone — the real element, its draft slot arranged, its face shown.
        UserControl sample = Ux.Group("pos-dm-sample", Ux.Muted($"🧪 {PosAppStrings.DesignModeSample} · {PosAppStrings.DesignModeSampleHint}"), PosAppStrings.DesignModeSample);
        _col.Children.Add(sample);
        foreach (string zone in PosMoneyWindowIds.ZonesOf(_window))
            _col.Children.Add(SampleZone(wd, zone));
        // the list-shaped windows get sample rows too. Nothing opened, nothing reserved.
        if (_window == "openBills") _col.Children.Add(SampleBills(wd));
        if (_window == "receipts") _col.Children.Add(SampleReceipts(wd));
        _col.Children.Add(Ux.Section(PosAppStrings.DesignModeListTitle));
        // Filled by every zone and by the sections, then shown once as a single group.
        var hidden = new List<(string id, string zone)>();
        foreach (string zone in PosMoneyWindowIds.ZonesOf(_window))
            _col.Children.Add(ZoneGroup(r, wd, zone, hidden));
        // the sections inside the payment step — the same zone discipline one level down.
        if (_window == "payment") _col.Children.Add(SectionsGroup(r, hidden));
        // This goes after SectionsGroup, since sections also add to the hidden list. It is skipped
        // entirely when nothing is hidden.
        if (hidden.Count > 0) _col.Children.Add(HiddenGroup(r, hidden));
        // each list of the window opens its own list-view sheet.
        foreach (string list in PosMoneyWindowIds.ListsOf(_window))
        {
            string lname = _ed.Names.ListName(list) ?? list;
            var b = Ux.Button("☰ " + PosAppStrings.DesignModeListViewTitle + " · " + lname, "pos-dm-act-props", () => Shell.Open(new PosDesignListViewSheet(_ed, list), "design-listview", SheetPlacement.Right, 440), ButtonKind.Normal, true);
            AutomationProperties.SetName(b, PosAppStrings.DesignModeListViewTitle + " · " + lname);
            b.Margin = new Thickness(0, 8, 0, 0);
            _col.Children.Add(Ux.Wide(b, 8));
        }
    }

    /// <summary>One zone as the window draws it, each element a button with the face it would have; pressing one selects its row.</summary>
    private UIElement SampleZone(PosWindowDesign wd, string zone)
    {
        IReadOnlyList<string> today = PosMoneyWindowIds.Today(zone);
        // the zone as the payment step draws it.
        IReadOnlyList<string> shown = wd.Arrange(zone, today);
        // The payDone zone stacks full-width buttons, and the other zones wrap.
        bool stack = zone == "payDone";
        Panel row = stack ? new StackPanel() : new WrapPanel();
        foreach (string id in shown)
        {
            string face = NameOf(id);
            var b = Ux.Button(face, null, () => SelectRow(id), PosDesignCatalog.Element(id)?.Money == true ? ButtonKind.Tonal : ButtonKind.Normal);
            b.Margin = new Thickness(0, 0, 6, 6);
            if (stack) b.HorizontalAlignment = HorizontalAlignment.Stretch;
            // The face comes from the draft, so the sample shows a pending size, icon or label
            // before it is saved.
            PosMoneyFace.Apply(b, wd.Face(id, zone, PosMoneyFace.Name(face), Input), face);
            AutomationProperties.SetAutomationId(b, "pos-dm-el-" + PosDesignEditRules.Kebab(id));
            AutomationProperties.SetName(b, face);
            if (id == _selected) AutomationProperties.SetItemStatus(b, "selected");   // the one last chosen
            row.Children.Add(b);
        }
        string title = _ed.Names.ZoneName(zone) ?? zone;
        var col = new StackPanel { Margin = new Thickness(0, 8, 0, 0) };
        // The count compares shown ids with every id the zone can hold.
        col.Children.Add(Ux.Caption($"{title} · {PosAppStrings.DesignModeZoneCount(shown.Count, today.Count)}"));
        col.Children.Add(row);
        return Ux.Group("pos-dm-zone-" + PosDesignEditRules.Kebab(zone), col, title);
    }

    /// <summary>the bill list in the richest shape a row can have (kind, current, sale-or-not, amount, timer), with the list
    /// element's own density and minimum row height honoured — arranged through the same model the service draws with,
    /// `PosMoneyWindowLists`, so a sorted list's preview is the list.</summary>
    private UIElement SampleBills(PosWindowDesign wd)
    {
        PosListLook? look = wd.List("openBills", Input, designMode: true);
        var col = new StackPanel { Margin = new Thickness(0, 8, 0, 0) };
        foreach ((string name, OpenBillKind kind, string money, bool sale, string timer) in PosMoneyWindowLists.SortBills(
            [("#101", OpenBillKind.Current, "1 250", true, "⏱ 0:45 · 12′"), ("#102", OpenBillKind.Later, "480", false, ""), ("#103", OpenBillKind.ServiceFee, "2 100", false, "")],
            look?.Sort, x => x.Item1, x => double.Parse(x.Item3.Replace(" ", ""), System.Globalization.CultureInfo.InvariantCulture), _ => (long?)null))
        {
            // Only the sale row (#101) can be current, and only while the list shows the "current"
            // field.
            bool isCurrent = sale && PosMoneyWindowLists.Shows(look, "current");
            var nameBlock = Ux.Text(name, "Garvora.Text.Body", bold: isCurrent);
            // With "kind" shown, the current row reads, for example, "<kind> · ✓". Without "kind",
            // the current row gets a lone "✓" and the other rows get no caption.
            string sub = PosMoneyWindowLists.Shows(look, "kind") ? OpenBillsView.KindLabel(kind) + (isCurrent ? " · ✓" : "") : (isCurrent ? "✓" : "");
            var left = new StackPanel();
            left.Children.Add(nameBlock);
            if (sub.Length > 0) left.Children.Add(Ux.Caption(sub));
            var right = new StackPanel { Orientation = Orientation.Horizontal };
            if (timer.Length > 0 && PosMoneyWindowLists.Shows(look, "timer")) right.Children.Add(Ux.Caption(timer + "  "));
            right.Children.Add(Ux.Text(money, "Garvora.Text.Body"));
            var row = Ux.Split(left, right);
            // Compact gives 2 above and below, comfortable gives 10, and anything else or no look
            // gives 6.
            row.Margin = look?.Density switch { "compact" => new Thickness(0, 2, 0, 2), "comfortable" => new Thickness(0, 10, 0, 10), _ => new Thickness(0, 6, 0, 6) };
            // The minimum height is set only when the list look defines one.
            if (PosMoneyWindowLists.RowMinHeight(look) is double h) row.MinHeight = h;
            col.Children.Add(row);
        }
        return Ux.Group("pos-dm-listview-preview", col, _ed.Names.ListName("openBills"));
    }

    /// <summary>the receipt journal's rows, the same way — number, total, issued-at/cashier/table and the partial-refund mark, each under `wd.List("receipts")`'s look.</summary>
    private UIElement SampleReceipts(PosWindowDesign wd)
    {
        PosListLook? look = wd.List("receipts", Input, designMode: true);
        var col = new StackPanel { Margin = new Thickness(0, 8, 0, 0) };
        foreach ((int number, double total, bool refunded) in PosMoneyWindowLists.SortReceipts([(1003, 1250d, false), (1002, 480d, true), (1001, 2100d, false)], look?.Sort, s => s.Item2))
        {
            var left = new StackPanel();
            left.Children.Add(Ux.Text($"{PosAppStrings.PosReceiptNumberLabel} #{number}", "Garvora.Text.Body", bold: true));
            var details = new List<string>();
            if (PosMoneyWindowLists.Shows(look, "issuedAt")) details.Add("12:05");
            if (PosMoneyWindowLists.Shows(look, "cashier")) details.Add(PosAppStrings.DesignModeSample);
            if (PosMoneyWindowLists.Shows(look, "table")) details.Add("#5");
            if (details.Count > 0) left.Children.Add(Ux.Caption(string.Join(" · ", details)));
            if (refunded && PosMoneyWindowLists.Shows(look, "refundState")) left.Children.Add(Ux.Caption(PosAppStrings.PosPartiallyRefunded));
            // N0 under the invariant culture gives "1,250". Commas become spaces to match the bill
            // amounts, so 2100 shows as "2 100".
            var row = Ux.Split(left, Ux.Text(total.ToString("N0", System.Globalization.CultureInfo.InvariantCulture).Replace(",", " "), "Garvora.Text.Body"));
            row.Margin = look?.Density switch { "compact" => new Thickness(0, 2, 0, 2), "comfortable" => new Thickness(0, 10, 0, 10), _ => new Thickness(0, 6, 0, 6) };
            if (PosMoneyWindowLists.RowMinHeight(look) is double h) row.MinHeight = h;
            col.Children.Add(row);
        }
        return Ux.Group("pos-dm-listview-preview", col, _ed.Names.ListName("receipts"));
    }

    /// <summary>The ids a zone shows: a zone the draft has not laid out is arranged by `PosWindowDesign.Arrange` from the catalogue's defaults;
    /// a laid-out zone shows the draft's slot order, filtered to the ids this window reaches.</summary>
    private static IReadOnlyList<string> Shown(PosDesignEditRules r, PosWindowDesign wd, string zone)
    {
        IReadOnlyList<string> today = PosMoneyWindowIds.Today(zone);
        // A zone the draft has not laid out shows the default arrangement. The copy keeps the
        // returned list apart from the model's.
        if (!wd.Laid(zone)) return [.. wd.Arrange(zone, today)];
        HashSet<string> present = new(today, StringComparer.Ordinal);           // this window's ids
        var ordered = new List<string>();
        // Draft ids this window does not reach are dropped. This window's ids absent from the
        // draft order end up hidden in ZoneGroup.
        ordered.AddRange(r.Order(zone).Where(present.Contains));   // the draft's slot order, this window's part of it
        return ordered;
    }

    /// <summary>One zone: its shown rows with the slot's move up/down enabled, and its other ids collected as hidden.</summary>
    private UIElement ZoneGroup(PosDesignEditRules r, PosWindowDesign wd, string zone, List<(string id, string zone)> hidden)
    {
        string title = _ed.Names.ZoneName(zone) ?? zone;
        var col = new StackPanel { Margin = new Thickness(0, 8, 0, 0) };
        col.Children.Add(Ux.Section(title));
        IReadOnlyList<string> shown = Shown(r, wd, zone);
        // The full order keeps hidden slots, which is what lets NeighbourAt address a slot rather
        // than a shown position.
        List<string> full = [.. r.Order(zone)];
        // neighbours are addressed by SLOT INDEX in the zone's full order, so a move past a hidden slot lands before it.
        for (int i = 0; i < shown.Count; i++)
        {
            string id = shown[i];
            col.Children.Add(Row(r, id, zone, true, NeighbourAt(-1), NeighbourAt(+1)));

            // NeighbourAt reads the loop's shared i, so it gives the right neighbour only because
            // it runs at once inside this iteration. Deferring the call would see a later i.
            JsonObject? NeighbourAt(int delta)
            {
                int at = i + delta;
                if (at < 0 || at >= shown.Count) return null;
                // Example: full is [a, x, b] and shown is [a, b] because x is hidden. Moving b up
                // targets a's slot 0, so b lands before a instead of only swapping past x into
                // slot 1. An id missing from the full order falls back to its shown position.
                int index = full.IndexOf(shown[at]);            // the neighbour's SLOT
                JsonObject op = PosDesignOp.Move(id, zone, index < 0 ? at : index);
                // Try returns a refusal and null when the op is allowed. Returning null here
                // leaves the button disabled, because Small enables a button only when its op is
                // not null.
                return r.Try(op) is not null ? null : op;   // a move that would break a rule is simply not offered
            }
        }
        // Each hidden id keeps its zone, so the Add op in Row puts it back where it came from.
        foreach (string id in PosMoneyWindowIds.Today(zone))
            if (!shown.Contains(id)) hidden.Add((id, zone));
        AutomationProperties.SetName(col, title);
        return Ux.Group("pos-dm-list-zone-" + PosDesignEditRules.Kebab(zone), col, PosAppStrings.DesignModeA11yZone(title, shown.Count));
    }

    /// <summary>The sections inside the payment step — the zone discipline one level down: the catalogue's section rows in the draft's
    /// payment order, each with its move up/down, the rest collected as hidden.</summary>
    private UIElement SectionsGroup(PosDesignEditRules r, List<(string id, string zone)> hidden)
    {
        // the section catalogue is the sale elements' section rows
        var sectionRows = PosDesignCatalog.SaleElements.Where(e => e.Row == "paySections").Select(e => e.Id).ToList();
        // Sections take their up/down ops from Inspect's Prev/Next, not from slot-index arithmetic
        // as zones do.
        List<string> shown = [.. r.Order("payment").Where(sectionRows.Contains)];
        string title = _ed.Names.ZoneName("payment") ?? "payment";
        var col = new StackPanel { Margin = new Thickness(0, 8, 0, 0) };
        col.Children.Add(Ux.Section(title));
        for (int i = 0; i < shown.Count; i++)
        {
            string id = shown[i];
            PosDesignActions? actions = r.Inspect(id);
            col.Children.Add(Row(r, id, "payment", true, actions?.Prev.Op, actions?.Next.Op));
        }
        foreach (string id in sectionRows)
            if (!shown.Contains(id)) hidden.Add((id, "payment"));
        return Ux.Group("pos-dm-list-zone-" + PosDesignEditRules.Kebab("payment"), col, PosAppStrings.DesignModeA11yZone(title, shown.Count));
    }

    /// <summary>Every id of this window no zone shows — ranked like the element catalogue, with a toggle to bring them back.</summary>
    private UIElement HiddenGroup(PosDesignEditRules r, List<(string id, string zone)> hidden)
    {
        var col = new StackPanel { Margin = new Thickness(0, 8, 0, 0) };
        col.Children.Add(Ux.Section(PosAppStrings.DesignModeListHidden(hidden.Count)));
        string? bt = Shell.TakingView?.DesignBusinessType;
        // Rank decides the order, and the collection index i breaks ties so equal ranks keep zone
        // order. An id missing from the catalogue ranks as a sale-window element.
        var order = hidden.Select((h, i) => (h, i, window: PosDesignCatalog.Element(h.id)?.Window ?? "sale"))
            .OrderBy(x => PosCommandRank.RankOf(bt, x.window, x.h.id)).ThenBy(x => x.i).Select(x => x.h);
        foreach ((string id, string zone) in order) col.Children.Add(Row(r, id, zone, false, null, null));
        return Ux.Group("pos-dm-list-hidden", col, PosAppStrings.DesignModeListHidden(hidden.Count));
    }

    /// <summary>One element: a toggle (shown/hidden) and, for a shown one, the slot's move up/down and — only where it offers a size, icon
    /// or label choice — a ⋯ button that opens its look panel under the row.</summary>
    private UIElement Row(PosDesignEditRules r, string id, string zone, bool onScreen, JsonObject? up, JsonObject? down)
    {
        string slug = PosDesignEditRules.Kebab(id);
        string name = NameOf(id);
        var element = PosDesignCatalog.Element(id);
        // A shown row toggles to Hide, and a hidden row toggles to Add into its own zone.
        JsonObject toggleOp = onScreen ? PosDesignOp.Hide(id) : PosDesignOp.Add(id, zone);
        string? refused = r.Try(toggleOp);
        // a required (or refused) shown element cannot leave
        bool locked = onScreen && (element?.Required == true || refused is not null);
        // a locked element's name is marked
        string prefix = locked ? "🔒 " : "";
        var toggle = Ux.Chip(prefix + name, onScreen, "pos-dm-row-show-" + slug, () =>
        {
            // A locked toggle's click does nothing, so a refused Hide is never staged.
            if (locked) return;   // never stages a no-op
            Apply(toggleOp, id);
        });
        // A resource reference, so the target size follows a theme change without a render.
        toggle.SetResourceReference(MinHeightProperty, "Pos.Size.Target");
        // the state as DATA too: a screen reader's only way to tell shown from hidden
        AutomationProperties.SetItemStatus(toggle, onScreen ? "on" : "off");
        AutomationProperties.SetName(toggle, (onScreen ? PosAppStrings.DesignModeActHide : PosAppStrings.DesignModeActShow) + " · " + name);

        // WHY a locked element cannot leave
        if (locked)
        {
            string? why = element?.Required == true ? PosAppStrings.DesignModeFlagRequired : refused is not null ? (_ed.Names.Refuse(refused) ?? refused) : null;
            if (why is not null) { toggle.ToolTip = why; AutomationProperties.SetHelpText(toggle, why); }
        }
        var ud = new Grid { Margin = new Thickness(0, 0, 0, 4) };
        ud.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        for (int i = 0; i < 3; i++) ud.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        toggle.HorizontalAlignment = HorizontalAlignment.Left;   // chip, not the full-width Stretch default
        AutomationProperties.SetAutomationId(ud, "pos-dm-row-" + slug);
        AutomationProperties.SetName(ud, onScreen ? name : PosAppStrings.DesignModeA11yHidden(name));
        if (onScreen)
        {
            // Only the stacked zones use vertical arrows. The wrapped zones move left and right,
            // with earlier to the left.
            bool vertical = zone == "payDone" || zone == "payment";   // the stacked zones step DOWN/UP (earlier is up)
            var butUp = Small(vertical ? "▲" : "◀", "pos-dm-row-up-" + slug, PosAppStrings.DesignModeActUp + " · " + name, up, id);
            var butDown = Small(vertical ? "▼" : "▶", "pos-dm-row-down-" + slug, PosAppStrings.DesignModeActDown + " · " + name, down, id);
            PosDesignActions? actions = r.Inspect(id);
            // the payment sections offer no look panel
            bool moreEligible = actions is not null && (actions.Sizes.Any(s => s.Step.Enabled) || actions.Icon.Enabled || actions.Label.Enabled) && zone != "payment";
            // The empty op only makes Small enable the button. Small's click checks Tag first, and
            // Tag is set just below, so this op is never staged.
            var more = moreEligible ? Small("⋯", "pos-dm-row-more-" + slug, PosAppStrings.DesignModeActProps + " · " + name, new JsonObject(), null) : null;
            // a tag carries the id: a ⋯ button toggles the look panel of its row
            if (more is not null) more.Tag = id;
            ud.Children.Add(toggle);
            // The up button goes to column 1, down to 2 and ⋯ to 3. The toggle stays in the star
            // column 0, and a missing ⋯ just leaves column 3 empty.
            for (int i = 0; i < 3; i++) { if (new[] { butUp, butDown, more } is var btns && i < btns.Length && btns[i] is not null) Grid.SetColumn(btns[i]!, i + 1); }
            foreach (var b in new[] { butUp, butDown, more })
                if (b is not null) ud.Children.Add(b);

            // one column, two rows: the toggle and the move buttons; an open look panel sits under them (full width) — never inside the grid
            var col = new StackPanel();
            col.Children.Add(ud);
            // The panel shows only for the open row, and only when its actions could be read.
            if (_open == id && actions is not null) col.Children.Add(LookPanel(actions, id, name));
            // Posted at Input priority so focus lands on the rebuilt toggle once the new tree is
            // in place. Focusing during the build would target a control not yet attached.
            if (id == _selected) Dispatcher.BeginInvoke(DispatcherPriority.Input, new Func<bool>(() => toggle.Focus()));   // a render rebuilds every row — the one last changed gets its focus back
            return col;
        }
        ud.Children.Add(toggle);
        return ud;
    }

    /// <summary>A small move/props button — grid-positioned, labelless, reachable by keyboard with its name.</summary>
    private Button Small(string glyph, string testId, string a11y, JsonObject? op, string? id)
    {
        // The button is declared before it is built so the click lambda can read its own Tag at
        // click time.
        Button b = null!;
        b = Ux.Button(glyph, testId, () =>
        {
            // Opening another row's panel replaces the open one, since _open holds a single id.
            // Pressing the same ⋯ again closes it.
            if (b.Tag is string rowId)      // a ⋯ row: toggle its inline panel open/closed — only ONE panel open at a time
            {
                _open = _open == rowId ? null : rowId;
                _selected = rowId;
                Render();
            }
            else if (op is not null) Apply(op, id);
        }, ButtonKind.Quiet, op is not null);
        AutomationProperties.SetName(b, a11y);
        b.ToolTip = a11y;
        // the same target size resource the row's chip carries
        b.SetResourceReference(MinWidthProperty, "Pos.Size.Target");
        b.SetResourceReference(MinHeightProperty, "Pos.Size.Target");
        b.Margin = new Thickness(4, 0, 0, 0);
        return b;
    }

    /// <summary>An open element's look panel — the size choices, shown whenever a size may still be taken or one is already set,
    /// and the icon and label buttons where the element offers them.</summary>
    private UIElement LookPanel(PosDesignActions a, string id, string name)
    {
        var groupUi = new StackPanel { Margin = new Thickness(12, 0, 0, 8) };
        AutomationProperties.SetAutomationId(groupUi, "pos-dm-actions");
        AutomationProperties.SetName(groupUi, name);
        // A size already set is shown even when no step is allowed, so the admin can still see
        // which size applies.
        if (a.Sizes.Any(s => s.Step.Enabled || s.Current))
        {
            groupUi.Children.Add(Ux.Caption(PosAppStrings.DesignModeActSize));
            var row = new WrapPanel();
            foreach (PosDesignSizeChoice s in a.Sizes)
            {
                string levelName = s.Size switch { "icon" => PosAppStrings.DesignModeSizeIcon, "sm" => PosAppStrings.DesignModeSizeSm, "lg" => PosAppStrings.DesignModeSizeLg, _ => PosAppStrings.DesignModeSizeMd };
                // The current size may carry no op, and then pressing it stages nothing.
                var bIcon = Ux.Chip(levelName, s.Current, "pos-dm-size-" + s.Size, () => { if (s.Step.Op is { } op) Apply(op, id); });
                // The current size stays enabled so it reads as chosen rather than greyed out.
                bIcon.IsEnabled = s.Step.Enabled || s.Current;
                bIcon.Margin = new Thickness(0, 0, 6, 6);
                bIcon.SetResourceReference(MinHeightProperty, "Pos.Size.Target");
                // The reason is shown only when the editor has a name for the refusal code.
                if (!s.Step.Enabled && s.Step.Refuse is { } sr && _ed.Names.Refuse(sr) is { } srOk)
                {
                    bIcon.ToolTip = srOk;
                    AutomationProperties.SetHelpText(bIcon, srOk);
                }
                row.Children.Add(bIcon);
            }
            groupUi.Children.Add(row);
        }
        // the element's own icon / label choosers
        var btnRow = new WrapPanel();
        if (a.Icon.Enabled)
        {
            var bIcon = Ux.Button("◇ " + PosAppStrings.DesignModeActIcon, "pos-dm-act-icon", () => _ed.OpenIcon(id));
            bIcon.Margin = new Thickness(0, 0, 6, 6);
            btnRow.Children.Add(bIcon);
        }
        if (a.Label.Enabled)
        {
            var bLabel = Ux.Button("Aa " + PosAppStrings.DesignModeActLabel, "pos-dm-act-label", () => _ed.OpenLabel(id));
            bLabel.Margin = new Thickness(0, 0, 6, 6);
            btnRow.Children.Add(bLabel);
        }
        groupUi.Children.Add(btnRow);
        return groupUi;
    }

    /// <summary>Stages one op with a note naming the element.</summary>
    private void Apply(JsonObject op, string? id)
    {
        // Set before staging so the render that follows the change finds the id and restores focus
        // to its row.
        _selected = id;   // remembered so the render re-focuses it
        // The note reads, for example, "<element face> · ✓". With no id it is just "✓".
        Shell.Design.Apply(op, (id is null ? "" : NameOf(id) + " · ") + Toast);
    }

    /// <summary>Touch has no selection, so a sample button marks its element as the chosen one and re-renders.</summary>
    private void SelectRow(string id)
    {
        _selected = id;
        Render();
    }

    private void OnKey(object sender, System.Windows.Input.KeyEventArgs e)
    {
        // The shortcut works only while a row's toggle has focus, and the row's slug is read back
        // from the toggle's automation id.
        if (Keyboard.FocusedElement is not FrameworkElement fe) return;
        string aid = AutomationProperties.GetAutomationId(fe);
        if (!aid.StartsWith("pos-dm-row-show-", StringComparison.Ordinal)) return;
        string slug = aid["pos-dm-row-show-".Length..];
        string? target = null;
        // With Alt held, WPF reports the arrow in SystemKey rather than Key. The exact Alt match
        // ignores Alt+Shift and similar chords. Left and Right map to up and down whatever the
        // zone's orientation.
        if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey is Key.Up or Key.Left) target = "pos-dm-row-up-" + slug;
        else if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey is Key.Down or Key.Right) target = "pos-dm-row-down-" + slug;
        if (target is null) return;
        // A disabled button means no allowed move, so the key passes through unhandled. Raising
        // Click runs the same handler a press would, so the op is staged with its note.
        if (Find(this, target) is Button btn && btn.IsEnabled) { btn.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent)); e.Handled = true; }
    }

    /// <summary>
    /// A depth-first search that returns the first match. It only finds buttons already in the
    /// visual tree.
    /// </summary>
    private static FrameworkElement? Find(DependencyObject root, string aid)
    {
        for (int i = 0, n = System.Windows.Media.VisualTreeHelper.GetChildrenCount(root); i < n; i++)
        {
            var child = System.Windows.Media.VisualTreeHelper.GetChild(root, i);
            if (child is FrameworkElement f && AutomationProperties.GetAutomationId(f) == aid) return f;
            if (Find(child, aid) is { } hit) return hit;
        }
        return null;
    }

    /// <summary>A face, not a technical name: the money elements read what the service shows for them; every other id falls back to the editor's name.</summary>
    private string NameOf(string id)
    {
        string l = Shell.Session.Locale;
        ReceiptSendTexts t = ReceiptSendTexts.ForLocale(l);
        string face = id switch
        {
            "payMethodCash" => PosAppStrings.PosPaymentCash,
            "payMethodCard" => PosAppStrings.PosPaymentCard,
            "payMethodOnline" => PosAppStrings.PosPaymentOnline,
            "payMethodGiftCard" => PosAppStrings.StoredValueGcPayMethod,
            "payMethodCorporate" => PosAppStrings.StoredValueCorpPayMethod,
            "payMethodDebt" => PosAppStrings.StoredValueDebtPayMethod,
            "payMethodMixed" => PosMixedTexts.ForLocale(l).SplitPayment,
            "receiptRowSend" or "payDoneSend" => "✉️ " + t.SendButton,
            "payDoneQr" => "▦ " + t.QrButton,
            "payDoneOrderTicket" => PosPaperDocs.Label("pos.order-ticket"),
            "payDoneReprint" or "receiptCopy" => PosAppStrings.ServiceReceiptCopy,
            "payDoneNext" => _ed.Shell.Session.Prefs.ServiceMode == PosServiceMode.Table ? PosAppStrings.PosPayToTables : PosAppStrings.CashTenderNewCheck,
            "openBillsSearch" => PosOpenBillsTexts.ForLocale(l).Search,
            "openBillsKind" => OrdersStrings.BillKindLabel,
            "openBillsPrint" => PosPaperDocs.Label("money.open-bills"),
            "receiptsNoReceiptRefund" => "↩ " + RefundNoReceiptTexts.ForLocale(l).Entry,
            "receiptsPeriod" => PosAppStrings.CashShiftHistoryPeriod,
            "receiptsPay" => PosAppStrings.ServiceReceiptsPayment,
            "receiptsDiscount" => PosAppStrings.ServiceReceiptsDiscount,
            "receiptRefund" => PosAppStrings.PosRefund,
            "receiptExchange" => PosAppStrings.PosExchange,
            "receiptLoyaltyClaim" => "🎁 " + PosAppStrings.LoyaltyClaimButton,
            _ => _ed.NameOf(id),
        };
        return face;
    }
}
