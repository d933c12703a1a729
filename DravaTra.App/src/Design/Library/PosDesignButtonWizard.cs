/*
 * Runs a three-step sheet for creating or editing one custom button. Every user action replaces
 * the immutable draft `_d` with a `with` copy and calls `Render`, which clears `_body`, rebuilds
 * only the current step, resets the footer buttons and puts focus back on the element with the
 * same automation id. The references for step 1 load through `_lib.Refs`, whose callback
 * re-renders on the dispatcher. Closing compares `_d` with the `_start` baseline through
 * `DraftChanges` and asks for a discard confirmation when they differ. `Done` turns the draft into
 * an operation with `DoneOp` and hands both to `FinishWizard`.
 */
using DravaTra.App.Design.Commands;
using DravaTra.App.Design.Inspector;
using DravaTra.App.Design.Library;
using DravaTra.App.Design.TextInput;
using DravaTra.App.Screens;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Design.Keyboard;
using DravaTra.Design.Look;
using DravaTra.Design.Model;
using DravaTra.Icons;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using static DravaTra.App.Ui.Ux;
using TextBox = System.Windows.Controls.TextBox;

namespace DravaTra.App.Design.Library
{
    // Three steps: step 1 picks what the button does (kind and item), step 2 is the label,
    // the icon picker and a preview, step 3 only offers the zones the rules say are open.
    // The wizard operates on a draft (and keeps the start to tell "changed" from "back"):
    // the model is only touched when "Done" builds and applies one edit.
    public sealed partial class PosDesignButtonWizard : UserControl, IPosSheet
    {
        /// <summary>
        /// Supplies references, zone rules, display names, the button limit, the minimum touch size
        /// and the shell; every step reads from it.
        /// </summary>
        private readonly PosDesignLibrary _lib;
        /// <summary>
        /// The button being edited, or null for a new one; `DoneOp` weighs it against the draft to
        /// decide what edit "Done" makes.
        /// </summary>
        private readonly PosCustomButton? _before;
        /// <summary>
        /// When set, it pins the draft to the function pad at this index and makes step 2 the last
        /// step.
        /// </summary>
        private readonly int? _padSlot;
        private readonly StackPanel _body = new();
        private readonly TextBlock _stepBadge = Caption("");
        private readonly Button _back, _next, _done;
        /// <summary>
        /// The working draft, a record that is replaced and never mutated, so `_start` stays a
        /// separate snapshot.
        /// </summary>
        private PosDesignCbDraft _d;
        /// <summary>
        /// Baseline for `Changes`; `Next` moves its zone in step with an automatic zone pre-fill so
        /// that the pre-fill does not count as an edit.
        /// </summary>
        private PosDesignCbDraft _start;
        /// <summary>
        /// Runs from 1 to `Last`; `Render` draws the zone step for any value other than 1 or 2.
        /// </summary>
        private int _step;
        /// <summary>The last step: the zone (3), or the look (2) when a pad slot already fixes where it goes.</summary>
        private int Last => _padSlot is null ? 3 : 2;
        /// <summary>
        /// Stops a second discard confirmation from opening while one is pending; the
        /// confirmation's cancel callback clears it.
        /// </summary>
        private bool _asking;
        /// <summary>
        /// Whether the icon grid is drawn in step 2; picking an icon, `Back` and `OnBack` close it.
        /// </summary>
        private bool _iconsOpen;
        /// <summary>
        /// Reference lists per kind; replaced after a load callback or a retry.
        /// </summary>
        private PosDesignCbRefs _refs;
        /// <summary>
        /// The step 1 search box, or null on other steps; `OnKey` and `OnEnter` compare keyboard
        /// focus against it.
        /// </summary>
        private TextBox? _refSearch;
        /// <summary>
        /// Page cap for the reference list: it starts at 60, grows by 60 for each "more", and
        /// resets to 60 when the kind or the query changes.
        /// </summary>
        private int _refsMax = 60;
        /// <summary>
        /// The queries live in fields so a rebuilt search box starts with the text the user already
        /// typed.
        /// </summary>
        private string _refQuery = "";
        private string _iconQuery = "";

        public PosDesignButtonWizard(PosDesignLibrary lib, PosDesignCbDraft draft, int step,
            PosCustomButton? before = null, int? padSlot = null)
        {
            _lib = lib;
            _d = draft;
            _step = step;
            _before = before;
            _padSlot = padSlot;
            // only the free pad takes a chosen slot; the other zones keep the draft's
            // null → append
            if (padSlot is { } s) _d = _d with { Zone = "functionPad", Index = s };
            // The snapshot is taken after the pad slot is applied, so the forced zone and index
            // never count as a change.
            _start = _d;
            // Registers `LinksLoaded` so the list can be redrawn once slow reference data arrives.
            _refs = lib.Refs(LinksLoaded);

            AutomationProperties.SetAutomationId(_stepBadge, "pos-dm-cb-step");
            var cancel = Button(PosAppStrings.DesignModeCancel, "pos-dm-cb-cancel", TryClose);
            _back = Button(PosAppStrings.DesignModeCbBack, "pos-dm-cb-back", Back);
            _next = Button(PosAppStrings.DesignModeCbNext, "pos-dm-cb-next", Next, ButtonKind.Primary);
            _done = Button(PosAppStrings.DesignModeCbDone, "pos-dm-cb-done", Done, ButtonKind.Primary);
            // the footer buttons keep the store's floor
            foreach (var f in new[] { cancel, _back, _next, _done })
                f.MinHeight = System.Math.Max(f.MinHeight, lib.MinTarget);

            // `TryClose` doubles as the frame's close handler, so the header close goes through
            // the same discard check as Cancel.
            Content = PosSheet.Frame(
                PosAppStrings.DesignModeCbTitle, _body, TryClose, "pos-dm-cb",
                PosSheet.Actions(cancel, _back, _next, _done), header: _stepBadge);

            // `PreviewKeyDown` tunnels, so the sheet sees Up and Down before the focused search
            // box uses them to move the caret.
            PreviewKeyDown += OnKey;
            Render();
        }

        // ── layout ───────────────────────────────────────────────

        private void LinksLoaded() => Dispatcher.BeginInvoke(() =>
        {
            // the same object — the cache is in place; no doc change here
            _refs = _lib.Refs(null);
            // Runs through `Dispatcher.BeginInvoke`, so the rebuild happens on the UI thread
            // whatever thread the load finished on.
            Render();
        });

        /// <summary>
        /// Clearing `_body` destroys the focused element, so its automation id is read first and
        /// focus is restored by id after the rebuild.
        /// </summary>
        private void Render()
        {
            var focus = FocusedId();
            // Passes both the current step and `Last`, so a pad-slot wizard counts to 2 instead of
            // 3.
            _stepBadge.Text = PosDesignLibraryRules.StepText(PosAppStrings.Table.Get("DesignModeCbStep"), _step, Last);
            _body.Children.Clear();
            _refSearch = null; // replaced with the step's own search below
            switch (_step)
            {
                case 1: RenderKind(); break;
                case 2: RenderLook(); break;
                default: RenderZone(); break;
            }
            // Back shows from step 2 on, Next before the last step, Done only on the last step; in
            // a pad-slot flow, step 2 shows Back and Done.
            _back.Visibility = _step > 1 ? Visibility.Visible : Visibility.Collapsed;
            _next.Visibility = _step < Last ? Visibility.Visible : Visibility.Collapsed;
            _done.Visibility = _step == Last ? Visibility.Visible : Visibility.Collapsed;
            // Steps after 1 never block Next; step 1 needs both a kind and a picked item.
            _next.IsEnabled = _step != 1 || (_d.Kind is not null && _d.Ref is not null);
            _done.IsEnabled = _step == Last
                && PosDesignLibraryRules.DoneOp(_d, _before) is not null
                // "Done" needs an open zone picked there
                && (_step != 3 || ZoneOk(_d.Zone));
            // The restore is deferred, so an element the step itself focuses keeps that focus.
            RestoreFocus(focus);
        }

        /// <summary>
        /// Yields an id only for an element inside `_body` with a non-empty automation id; focus in
        /// the footer or elsewhere returns null, and nothing is restored.
        /// </summary>
        private string? FocusedId() =>
            Keyboard.FocusedElement is Visual v && _body.IsAncestorOf(v) && AutomationProperties.GetAutomationId(v) is { Length: > 0 } id
                ? id
                : null;

        /// <summary>
        /// Runs at input priority, after the new children have been laid out and can be found in
        /// the visual tree.
        /// </summary>
        private void RestoreFocus(string? id)
        {
            if (id is null) return;
            // after layout, and only when nothing inside the sheet holds the keyboard
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, () =>
            {
                // Leaves focus alone if something inside the body already took it after the
                // rebuild.
                if (Keyboard.FocusedElement is Visual v && _body.IsAncestorOf(v)) return;
                (Find(_body).FirstOrDefault(x => x.IsEnabled && x.Focusable
                    && AutomationProperties.GetAutomationId(x) == id))?.Focus();
            });
        }

        /// <summary>
        /// Walks the visual tree depth first in document order, lazily and without yielding the
        /// root; elements not yet in the visual tree are not found, hence the deferred callers.
        /// </summary>
        private static IEnumerable<FrameworkElement> Find(DependencyObject root)
        {
            var n = VisualTreeHelper.GetChildrenCount(root);
            for (var i = 0; i < n; i++)
            {
                var c = VisualTreeHelper.GetChild(root, i);
                if (c is FrameworkElement e) yield return e;
                foreach (var x in Find(c)) yield return x;
            }
        }

        // ── step 1: what it does ─────────────────────────────────

        private void RenderKind()
        {
            var carta = _lib.Names;
            // no local cap: existing buttons stay editable
            if (!_d.Editing && _lib.AtLimit)
                _body.Children.Add(LimitBanner());
            var kinds = new WrapPanel { Margin = new System.Windows.Thickness(0, 4, 0, 8) };
            var refused = new List<string>();
            foreach (var k in PosDesignLibraryRules.Kinds(_refs))
            {
                // an option with no pickable or linkable items is refused, not hidden;
                // while editing, only the current one is on
                var on = k.Enabled && (_d.Editing ? k.Kind == _d.Kind : !_lib.AtLimit);
                var kind = k.Kind;
                var shownName = KindName(kind);
                var t = Chip(shownName, _d.Kind == kind, "pos-dm-cb-kind-" + k.Tail, () =>
                {
                    // Picking another kind clears the item, the query and the page cap, because an
                    // item id from one kind means nothing in another.
                    if (_d.Kind == kind) return; // the picked one — nothing to clear
                    _d = _d with { Kind = kind, Ref = null, RefName = null };
                    _refQuery = "";
                    _refsMax = 60;
                    Render();
                });
                t.IsEnabled = on;
                t.Margin = new System.Windows.Thickness(0, 0, 6, 6);
                t.MinHeight = t.MinWidth = _lib.MinTarget;
                // the selected option keeps its look; State only names the box state
                AutomationProperties.SetItemStatus(t, _d.Kind == kind ? "selected" : "");
                if (k.Why is { } why)
                {
                    // Known reason codes map to their own texts; any other code falls back to the
                    // names provider's generic reference refusal, or to the raw code if that is
                    // null.
                    var msg = why switch
                    {
                        "noQuickSets" => PosAppStrings.DesignModeCbNoQuickSets,
                        "noLinks" => PosAppStrings.DesignModeCbNoLinks,
                        "noMenu" => PosAppStrings.PosMenuEmpty,
                        _ => carta.Refuse("ref", null, null) ?? why,
                    };
                    t.ToolTip = msg;
                    // While editing, the tooltip and help text are still set, but the shared note
                    // lists refusals only for new buttons.
                    if (!_d.Editing) refused.Add($"{shownName} — {msg}");
                    ToolTipService.SetShowOnDisabled(t, true);
                    AutomationProperties.SetHelpText(t, msg);
                }
                kinds.Children.Add(t);
            }
            _body.Children.Add(kinds);
            if (refused.Count > 0)
            {
                var note = Caption(string.Join("\n", refused));
                note.TextWrapping = System.Windows.TextWrapping.Wrap;
                note.Margin = new System.Windows.Thickness(0, 0, 0, 8);
                _body.Children.Add(note);
            }

            // the chosen kind decides what the next block offers
            var kindNow = _d.Kind;
            // With no kind chosen, step 1 ends at the chips.
            if (kindNow is null) return;
            // A failed link load replaces the search and list with a warning and a retry button.
            if (kindNow == "link" && _refs.LinkFailed)
            {
                _body.Children.Add(Banner(PosAppStrings.SyncLoadFailed, BannerTone.Warning,
                    "pos-dm-cb-links-error"));
                var retry = Button(PosAppStrings.DesignModeSaveRetry, "pos-dm-cb-links-retry",
                    () =>
                    {
                        // Retrying swaps in the fresh refs object and redraws at once, so the list
                        // shows its loading state until `LinksLoaded` fires.
                        _refs = _lib.RetryLinks(LinksLoaded);
                        Render();
                    });
                retry.MinHeight = _lib.MinTarget;
                retry.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                retry.Margin = new System.Windows.Thickness(0, 8, 0, 0);
                _body.Children.Add(retry);
                return;
            }
            // Seeded with `_refQuery`, so the query survives full re-renders.
            var search = Input("pos-dm-cb-search", PosAppStrings.DesignModeLibSearch, _refQuery);
            PosDesignTextInput.Attach(search, PosDesignFieldKind.Text, _lib.Shell.Session.Locale);
            var list = new StackPanel();
            // the list refills on every stroke
            search.TextChanged += (_, _) =>
            {
                _refQuery = search.Text;
                _refsMax = 60;
                RefillList(list, kindNow);
            };
            _body.Children.Add(Labeled(PosAppStrings.DesignModeLibSearch, search));
            list.Margin = new System.Windows.Thickness(0, 6, 0, 0);
            _body.Children.Add(list);
            RefillList(list, kindNow);
            // Set after the box is built; `Render` nulled it earlier so that another step never
            // sees a stale box.
            _refSearch = search;
            // initial focus is the search, not the first member row
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, () =>
            {
                // Skips the focus if the user has left step 1 or a later render has already
                // replaced this search box.
                if (_step != 1 || _refSearch != search) return;
                if (Keyboard.FocusedElement is Visual v && _body.IsAncestorOf(v)) return;
                search.Focus();
            });
        }

        // rows for the kind's page — table capped, "more" opens the next page
        private void RefillList(StackPanel list, string kind)
        {
            // Shows an ellipsis while the kind's list is still null (not loaded) and an
            // empty-state text when the query matches nothing.
            list.Children.Clear();
            var all = _refs.Of(kind);
            if (all is null) { list.Children.Add(Muted("…")); return; }
            // Returns at most `_refsMax` matches plus the full match count. Example: 150 matches
            // with a cap of 60 give 60 rows, a "60 / 150" style count and a "more" button.
            var (found, total) = PosDesignLibraryRules.FindRefsPage(all, _refQuery, _refsMax);
            if (found.Count == 0)
            {
                list.Children.Add(Muted(PosAppStrings.DesignModeLibEmpty));
                return;
            }
            foreach (var r in found)
            {
                var id = r.Id;
                // A non-empty hint is joined to the name, so items with the same name can be told
                // apart.
                var label = r.Hint is { Length: > 0 } h ? $"{r.Name} · {h}" : r.Name;
                // Each row's automation id is built from the item id through `RefTail`; `OnKey`
                // finds rows by this prefix.
                var row = ListItem(label, "pos-dm-cb-ref-" + PosDesignLibraryRules.RefTail(id),
                    () => Pick(r), selected: _d.Ref == id);
                row.MinHeight = _lib.MinTarget;
                AutomationProperties.SetItemStatus(row, _d.Ref == id ? "selected" : "");
                list.Children.Add(row);
            }
            // the count and "more" show only while the page is capped
            if (total > found.Count)
            {
                var count = Caption(PosAppStrings.DesignModeZoneCount(found.Count, total));
                AutomationProperties.SetAutomationId(count, "pos-dm-cb-refs-count");
                count.Margin = new System.Windows.Thickness(0, 8, 0, 4);
                list.Children.Add(count);
                var more = Button(PosAppStrings.DesignModeMore, "pos-dm-cb-refs-more",
                    () => { _refsMax += 60; RefillList(list, kind); });
                more.MinHeight = _lib.MinTarget;
                more.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                list.Children.Add(more);
            }
        }

        /// <summary>
        /// Picking an item moves straight to step 2, skipping Next; `Back` returns to the list with
        /// the pick marked.
        /// </summary>
        private void Pick(PosDesignCbRef r)
        {
            _d = _d with { Ref = r.Id, RefName = r.Name };
            _step = 2; // one pick is enough — the next decision is how it sits on the screen
            Render();
        }

        /// <summary>
        /// Recomputes the same page the list shows, for `OnEnter`; it is empty when no kind is
        /// chosen or the kind's list has not loaded.
        /// </summary>
        private IReadOnlyList<PosDesignCbRef> FoundRefs()
        {
            var kind = _d.Kind;
            var all = kind is null ? null : _refs.Of(kind);
            return all is null
                ? Array.Empty<PosDesignCbRef>()
                : PosDesignLibraryRules.FindRefsPage(all, _refQuery, _refsMax).Item1;
        }

        // arrows move between search, rows and "more"; only over a real list, so
        // everywhere else the arrows keep their text-editing job.
        private void OnKey(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Acts only on step 1, with no modifier keys held, and only for Up or Down.
            if (_step != 1 || Keyboard.Modifiers != System.Windows.Input.ModifierKeys.None || e.Key is not (System.Windows.Input.Key.Down or System.Windows.Input.Key.Up)) return;
            // The navigable rows are the enabled reference rows and the "more" button, in visual
            // order.
            var rows = Find(_body).OfType<System.Windows.Controls.Primitives.ButtonBase>().Where(b =>
                b.IsEnabled && AutomationProperties.GetAutomationId(b) is { } id
                && (id.StartsWith("pos-dm-cb-ref-", System.StringComparison.Ordinal) || id == "pos-dm-cb-refs-more")).ToList();
            if (rows.Count == 0) return;
            if (_refSearch is { } s && Keyboard.FocusedElement == s)
            {
                // Up from the search box is not handled, so the text box keeps its normal
                // behaviour; Down jumps to the first row.
                if (e.Key != System.Windows.Input.Key.Down) return;
                rows[0].Focus(); e.Handled = true; return;
            }
            // Focus on a chip or another control leaves the arrows unhandled.
            if (Keyboard.FocusedElement is not System.Windows.Controls.Primitives.ButtonBase sel) return;
            var i = rows.IndexOf(sel);
            if (i < 0) return;
            var next = i + (e.Key == System.Windows.Input.Key.Down ? 1 : -1);
            // Up from the first row returns to the search box; Down from the last row is marked
            // handled but moves nothing.
            if (next < 0) _refSearch?.Focus();
            else if (next < rows.Count) rows[next].Focus();
            e.Handled = true;
        }

        /// <summary>
        /// Any kind other than the first three, including "link", gets the link label.
        /// </summary>
        private static string KindName(string kind) => kind switch
        {
            "dish" => PosAppStrings.DesignModeCbKindDish,
            "category" => PosAppStrings.DesignModeCbKindCategory,
            "quickSet" => PosAppStrings.DesignModeCbKindQuickSet,
            _ => PosAppStrings.DesignModeCbKindLink,
        };

        // ── step 2: label · icon · preview ───────────────────────

        private void RenderLook()
        {
            // `maxLength` limits raw characters; the stricter 16 limit below is counted by
            // `LabelLength` and trimmed by code points.
            var field = Input("pos-dm-cb-label", PosAppStrings.DesignModeLabelField, _d.Label ?? "",
                maxLength: 32);
            PosDesignTextInput.Attach(field, PosDesignFieldKind.Label, _lib.Shell.Session.Locale);
            var count = Caption("");
            AutomationProperties.SetAutomationId(count, "pos-dm-label-count");
            // the preview wears the role's resource, whatever the skin points the theme names at
            var preview = new Button
            {
                IsHitTestVisible = false, Focusable = false, IsTabStop = false,
                Margin = new System.Windows.Thickness(0, 8, 0, 8),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
            };
            // A resource reference, unlike a fixed style, lets the preview follow a theme or skin
            // swap.
            preview.SetResourceReference(FrameworkElement.StyleProperty, RoleStyle(ButtonKind.Normal));

            // Updates the label, the counter, the preview and Done's enabled state; it runs on
            // every text change and once when the step is built.
            var apply = () =>
            {
                var n = PosDesignEditRules.LabelLength(field.Text);
                // the text cannot end up past the cap even if a paste lands mid-typing
                if (n > 16)
                {
                    // Setting `Text` raises `TextChanged` again, so `apply` re-runs on the trimmed
                    // text and updates the draft then. Example: a 20-long paste is cut to 16, and
                    // that second pass stores it.
                    field.Text = PosDesignJson.TakeCodePoints(field.Text, 16);
                    field.CaretIndex = field.Text.Length;
                    return;
                }
                // A blank label is stored as null, so `LabelFor` falls back to the item's own
                // naming.
                _d = _d with { Label = string.IsNullOrWhiteSpace(field.Text) ? null : field.Text };
                count.Text = PosAppStrings.DesignModeLabelCount(n);
                var shown = PosDesignLibraryRules.LabelFor(_d) ?? _d.RefName ?? _d.Ref ?? "";
                // The icon falls back in order: the chosen icon, the business type's item icon for
                // dishes, the catalog icon for other kinds, and finally "star".
                var icon = _d.Icon ?? (_d.Kind == "dish"
                    ? PosCustomButtonActions.ItemIcon(_lib.BusinessType)
                    : _d.Kind is { } kind ? PosDesignCatalog.CustomButtonIcon(kind) : null) ?? "star";
                // A name that does not parse as an icon leaves the preview as plain text.
                preview.Content = PosIcons.TryParse(icon, out var name)
                    ? PosActionIcon.Row(name, new TextBlock { Text = shown })
                    : shown;
                AutomationProperties.SetName(preview, shown);
                // Typing does not call `Render`, so Done's state is refreshed here.
                _done.IsEnabled = _step == Last && PosDesignLibraryRules.DoneOp(_d, _before) is not null;
            };
            field.TextChanged += (_, _) => apply();
            _body.Children.Add(Labeled(PosAppStrings.DesignModeLabelField, field));
            _body.Children.Add(count);
            // A draft with no kind is described with the dish label.
            _body.Children.Add(Muted($"{_d.RefName ?? _d.Ref ?? ""} — {KindName(_d.Kind ?? "dish")}"));
            _body.Children.Add(preview);
            _body.Children.Add(Muted(PosAppStrings.DesignModeLabelNotTranslated));

            // the icon button names the chosen picture, if any, and toggles the grid
            var iconButton = Button(PosAppStrings.DesignModeActIcon + (_d.Icon is { } chosen ? ": " + chosen : ""),
                "pos-dm-cb-icon", () => { _iconsOpen = !_iconsOpen; Render(); });
            iconButton.MinHeight = _lib.MinTarget;
            AutomationProperties.SetItemStatus(iconButton, _iconsOpen ? "expanded" : "collapsed");
            iconButton.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            iconButton.Margin = new System.Windows.Thickness(0, 8, 0, 4);
            _body.Children.Add(iconButton);
            if (_iconsOpen) _body.Children.Add(IconGrid());

            apply();
            // with the grid closed the label field takes the keyboard
            if (!_iconsOpen) Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, () => field.Focus());
        }

        // rendered only while open; the search filters the icon names
        private UIElement IconGrid()
        {
            var panel = new StackPanel { Margin = new System.Windows.Thickness(0, 0, 0, 8) };
            var search = Input("pos-dm-icon-search", PosAppStrings.DesignModeIconSearch, _iconQuery);
            PosDesignTextInput.Attach(search, PosDesignFieldKind.Text, _lib.Shell.Session.Locale);
            var icons = new WrapPanel { Margin = new System.Windows.Thickness(0, 6, 0, 6) };
            // Typing rebuilds only the glyph panel, so the icon search keeps focus.
            search.TextChanged += (_, _) => { _iconQuery = search.Text; RefillIcons(icons); };
            panel.Children.Add(Labeled(PosAppStrings.DesignModeIconSearch, search));
            var clear = Button(PosAppStrings.DesignModeIconDefault, "pos-dm-icon-clear", () =>
            {
                _d = _d with { Icon = null };
                _iconsOpen = false;
                Render();
            }, ButtonKind.Normal, _d.Icon is not null);
            clear.MinHeight = _lib.MinTarget;
            panel.Children.Add(Wide(clear));
            panel.Children.Add(icons);
            RefillIcons(icons);
            return panel;
        }

        /// <summary>
        /// Rebuilds the glyphs for the current query; names that `PosIcons` cannot parse are
        /// skipped.
        /// </summary>
        private void RefillIcons(WrapPanel iconGrid)
        {
            iconGrid.Children.Clear();
            foreach (var name in PosDesignIconSearch.Find(_iconQuery, PosDesignIconWords.All))
            {
                if (!PosIcons.TryParse(name, out var icon)) continue;
                // the name beside each glyph keeps the keyboard pass able
                // to tell the rows apart without the tooltip
                var fill = Text(name, "Garvora.Text.Caption", null, false, true);
                var glyph = PosActionIcon.Glyph(icon, fill);
                glyph.Width = glyph.Height = 28;
                var b = new Button
                {
                    Content = glyph,
                    Margin = new System.Windows.Thickness(0, 0, 6, 6),
                    ToolTip = name,
                };
                // only the chosen glyph takes the primary role
                b.SetResourceReference(FrameworkElement.StyleProperty,
                    RoleStyle(name == _d.Icon ? ButtonKind.Primary : ButtonKind.Normal));
                // Each glyph button gets the library's minimum target in both directions.
                b.MinWidth = b.MinHeight = _lib.MinTarget;
                AutomationProperties.SetAutomationId(b, "pos-dm-icon-" + name);
                AutomationProperties.SetName(b, name);
                if (name == _d.Icon) AutomationProperties.SetItemStatus(b, "current");
                // Choosing an icon closes the grid and re-renders, so the icon button's caption
                // and the preview show the new choice.
                b.Click += (_, _) => { _d = _d with { Icon = name }; _iconsOpen = false; Render(); };
                iconGrid.Children.Add(b);
            }
        }

        // ── step 3: where ────────────────────────────────────────

        private bool ZoneOk(string? zone) =>
            zone is not null
            && _lib.Rules is { } rules
            && PosDesignLibraryRules.Zones(rules, _d).FirstOrDefault(z => z.Zone == zone)?.Step.Enabled == true;

        private void RenderZone()
        {
            var carta = _lib.Names;
            // Unlike step 1, the limit banner shows here for edits as well as for new buttons.
            if (_lib.AtLimit) _body.Children.Add(LimitBanner());
            _body.Children.Add(Section(PosAppStrings.DesignModeCbWhere));
            var rules = _lib.Rules;
            // Without loaded rules, the step shows only its heading and Done stays disabled
            // through `ZoneOk`.
            if (rules is null) return;
            // A narrow layout packs the zones into two columns.
            Panel zones = _lib.Narrow ? new UniformGrid { Columns = 2 } : new StackPanel();
            var opciones = PosDesignLibraryRules.Zones(rules, _d);
            foreach (var o in opciones)
            {
                var zone = o.Zone; // the catalog's identity — the draft's value IS this string
                var pick = ListItem(carta.ZoneName(zone) ?? zone, "pos-dm-cb-zone-" + PosDesignEditRules.Kebab(zone),
                    () => { _d = _d with { Zone = zone, Index = null }; Render(); }, _d.Zone == zone);
                pick.IsEnabled = o.Step.Enabled;
                pick.MinHeight = _lib.MinTarget;
                AutomationProperties.SetItemStatus(pick, _d.Zone == zone ? "selected" : "");
                var col = new StackPanel();
                col.Children.Add(pick);
                // The reason note appears only for a disabled zone whose refusal code resolves to
                // text.
                if (!o.Step.Enabled && o.Step.Refuse is { } refuse && carta.Refuse(refuse, null, null) is { } why)
                {
                    pick.ToolTip = why;
                    ToolTipService.SetShowOnDisabled(pick, true);
                    AutomationProperties.SetHelpText(pick, why);
                    var note = Caption(why);
                    note.TextWrapping = System.Windows.TextWrapping.Wrap;
                    note.Margin = new System.Windows.Thickness(8, -2, 0, 6);
                    col.Children.Add(note);
                }
                zones.Children.Add(col);
            }
            _body.Children.Add(zones);
            // the keyboard lands on the picked zone, else on the first open one
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, () =>
            {
                // strict step gate: _back / _done are Collapsed on other steps but stay focusable,
                // so descendant-only would let a queued focus act on a hidden sheet. Step 3 only.
                if (_step != 3) return;
                if (Keyboard.FocusedElement is Visual v && _body.IsAncestorOf(v)) return;
                var focusable = Find(zones).OfType<System.Windows.Controls.Primitives.ButtonBase>()
                    .Where(b => b.IsEnabled).ToList();
                // Focus goes to the selected zone if it is enabled, otherwise to the first enabled
                // zone; with none, nothing is focused.
                var target = focusable.FirstOrDefault(b =>
                    AutomationProperties.GetItemStatus(b) == "selected") ?? focusable.FirstOrDefault();
                target?.Focus();
            });
            var fin = _d.Zone;
            if (fin is not null)
            {
                // the new button lands after the zone's current ones
                var spot = rules.Order(fin).Count + 1;
                var name = PosDesignLibraryRules.LabelFor(_d) ?? _d.RefName ?? _d.Ref ?? "";
                var note = Muted($"＋ {name} → {carta.ZoneName(fin) ?? fin} · {spot.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
                note.Margin = new System.Windows.Thickness(0, 8, 0, 0);
                _body.Children.Add(note);
            }
        }

        private static UIElement LimitBanner() =>
            Banner(PosAppStrings.DesignModeCbLimit, BannerTone.Warning, "pos-dm-cb-limit");

        // ── navigation ───────────────────────────────────────────

        private void Back()
        {
            // `_iconsOpen` is reset, so returning to step 2 starts with the grid closed.
            if (_step <= 1) return;
            _step--;
            _iconsOpen = false;
            Render();
        }

        private void Next()
        {
            // Repeats the checks behind Next's enabled state, because `OnEnter` calls `Next`
            // directly.
            if (_step >= Last || (_step == 1 && (_d.Kind is null || _d.Ref is null))) return;
            _step++;
            // the zone this device used last, when it is still open
            if (_step == 3 && _d.Zone is null
                && _lib.LastZone is { } last && ZoneOk(last))
            {
                _d = _d with { Zone = last };
                // The baseline takes the same zone, so the pre-fill alone does not trigger the
                // discard prompt.
                _start = _start with { Zone = last };
            }
            Render();
        }

        private void Done()
        {
            // Repeats the enabled checks, since Enter reaches `Done` without the button.
            if (PosDesignLibraryRules.DoneOp(_d, _before) is not { } op) return;
            if (_step == 3 && !ZoneOk(_d.Zone)) return;
            if (_lib.FinishWizard(_d, op))
            {
                // the zone is recorded only when the edit landed
                if (_step == 3) _lib.LastZone = _d.Zone;
            }
        }

        /// <summary>
        /// The number of differences between the baseline and the current draft, as counted by
        /// `DraftChanges`.
        /// </summary>
        private int Changes => PosDesignLibraryRules.DraftChanges(_start, _d);

        private void TryClose()
        {
            // An unchanged draft closes without asking.
            if (Changes == 0)
            {
                _lib.Shell.Close(this);
                return;
            }
            AskDiscard();
        }

        private void AskDiscard()
        {
            if (_asking) return;
            _asking = true;
            // Deferred, so the confirmation opens after the current input event has finished; it
            // gets a callback that closes this sheet and one that clears `_asking`.
            Dispatcher.BeginInvoke(() =>
            {
                _lib.Shell.Open(new PosDesignDiscardConfirm(_lib, Changes,
                        () => _lib.Shell.Close(this),
                        () => _asking = false),
                    "design-own-button", SheetPlacement.Center, 440);
            });
        }

        public bool CanDismiss
        {
            get
            {
                // Returns true only when nothing changed; otherwise it opens the confirmation and
                // refuses the dismissal.
                if (Changes == 0) return true;
                AskDiscard();
                return false;
            }
        }

        public bool OnEnter()
        {
            // Enter in the search picks the first match unless the picked item is among them
            if (_step == 1 && _refSearch is { } s && Keyboard.FocusedElement == s)
            {
                var found = FoundRefs();
                if (found.Count > 0 && (_d.Ref is null || found.All(x => x.Id != _d.Ref)))
                {
                    Pick(found[0]);
                    return true;
                }
            }
            if (_step < Last) Next();
            else Done();
            // Always reports Enter as handled, even when `Next` or `Done` refuse.
            return true;
        }

        public bool OnBack()
        {
            // Back first closes an open icon grid, then steps back; on step 1 it returns false and
            // lets the caller handle it.
            if (_iconsOpen)
            {
                _iconsOpen = false;
                Render();
                return true;
            }
            if (_step <= 1) return false;
            Back();
            return true;
        }
    }
}
