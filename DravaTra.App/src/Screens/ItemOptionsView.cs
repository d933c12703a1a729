/*
 * Shows a full-screen sheet where a menu item's variants, add-ons and modifiers are picked, along
 * with a quantity, and hands the result to a callback. The constructor seeds the selection from
 * availability defaults, overlays an optional preset, lays out the fixed parts and calls Render.
 * Render builds one control per option and wires its events to change the shared `_variants`,
 * `_addons`, `_modifiers` and `_prefixes` state. Each change then calls RefreshGroup for the
 * affected modifier group and RenderFooter, which rebuilds the add button with the live total and
 * the enabled state from Valid. Add compacts the modifiers and prefixes before invoking `_onAdd`.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Garvora.Core.Orders;
using Garvora.Orders.Hall;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Catalog;

namespace DravaTra.App.Screens;

/// A full screen over the ticket (not a dialog) for dish config.
/// Variants (one of each group, defaults pre-picked), add-ons and modifiers
/// (via ModifierGroups) with quantity.
public sealed class ItemOptionsView : UserControl, IPosSheet
{
    readonly CdnMenuItem _item;
    readonly string _currency, _locale;
    /// <summary>
    /// Receives, in order: variants, add-on ids, modifiers keyed by group, compacted prefix codes
    /// and the quantity.
    /// </summary>
    readonly Action<IReadOnlyDictionary<string, string>, IReadOnlyList<string>, IReadOnlyDictionary<string, IReadOnlyList<string>>,
        IReadOnlyDictionary<string, string>, int> _onAdd;
    readonly Action _onClosed;
    /// <summary>
    /// Maps group id to the chosen variant id; a radio's Checked handler overwrites the entry, so
    /// each group holds at most one.
    /// </summary>
    readonly Dictionary<string, string> _variants = new(StringComparer.Ordinal);
    /// <summary>
    /// Ids of the checked add-ons; the Checked handler keeps the list free of duplicates.
    /// </summary>
    readonly List<string> _addons = [];
    /// <summary>
    /// Maps group id to picked option ids; each click replaces the whole list with the result of
    /// ModifierGroups.Toggle.
    /// </summary>
    readonly Dictionary<string, IReadOnlyList<string>> _modifiers = new(StringComparer.Ordinal);
    /// Prefix codes of the picked modifiers, keyed by group and option.
    IReadOnlyDictionary<string, string> _prefixes = new Dictionary<string, string>(StringComparer.Ordinal);
    readonly StackPanel _groups = new();
    /// <summary>
    /// Its content is swapped by RenderFooter; it is not focusable, so tabbing lands on the button
    /// inside it.
    /// </summary>
    readonly ContentControl _footer = new ContentControl { IsTabStop = false, Focusable = false };
    readonly TextBlock _qty = Ux.Text("1", "Garvora.Text.Title");
    /// <summary>
    /// Never below 1, because both the constructor and StepQty clamp it.
    /// </summary>
    int _quantity = 1;
    /// <summary>
    /// Captured once and passed to every availability call, so defaults, badges and warnings all
    /// judge against the same instant.
    /// </summary>
    readonly DateTimeOffset _now = DateTimeOffset.UtcNow;

    public ItemOptionsView(OrderTakingView owner, CdnMenuItem item, string currency, string locale,
        Action? onShowInfo,
        Action<IReadOnlyDictionary<string, string>, IReadOnlyList<string>, IReadOnlyDictionary<string, IReadOnlyList<string>>,
            IReadOnlyDictionary<string, string>, int> onAdd, Action onClosed, PosItemOptionsPreset? preset = null)
    {
        _item = item;
        _currency = currency;
        _locale = locale;
        _onAdd = onAdd;
        _onClosed = onClosed;
        // Defaults first; a preset overrides them.
        foreach (var (g, v) in OptionAvailability.DefaultVariants(item, _now)) _variants[g] = v;
        foreach (var (g, xs) in OptionAvailability.DefaultModifiers(item.Modifiers, _now)) _modifiers[g] = xs;
        // A preset replaces the modifiers wholesale but merges variants per group, so a group the
        // preset omits keeps its default.
        if (preset is not null)
        {
            foreach (var (g, v) in preset.Variants) _variants[g] = v;
            _addons.AddRange(preset.Addons);
            _modifiers.Clear();
            foreach (var (g, xs) in preset.Modifiers) _modifiers[g] = xs;
            // A preset quantity of zero or below opens the sheet at 1.
            _quantity = Math.Max(1, preset.Quantity);
        }

        // A text button sits above the description.
        var body = new StackPanel();
        // The info button appears only when a callback is supplied.
        if (onShowInfo is not null)
        {
            var info = Ux.Button("ⓘ " + PosAppStrings.PosTakingDishInfo, Ux.Id("pos-item-info"), onShowInfo);
            info.HorizontalAlignment = HorizontalAlignment.Left;
            info.Margin = new(0, 0, 0, 8);
            body.Children.Add(info);
        }
        // Null, empty or whitespace descriptions are skipped.
        if (!string.IsNullOrWhiteSpace(item.Description))
        {
            var description = Ux.Muted(item.Description);
            description.Margin = new(0, 0, 0, 8);
            body.Children.Add(description);
        }
        // Render fills `_groups` later; adding it here keeps the option list above the quantity
        // row.
        body.Children.Add(_groups);
        _qty.MinWidth = 32;
        _qty.TextAlignment = TextAlignment.Center;
        _qty.VerticalAlignment = VerticalAlignment.Center;
        // The −/+ glyphs are single codepoints; a screen reader needs words.
        var minus = Ux.Button("−", null, () => StepQty(-1));
        AutomationProperties.SetName(minus, PosAppStrings.PosQuantity + " −");
        minus.MinWidth = 48;
        var plus = Ux.Button("+", null, () => StepQty(1));
        AutomationProperties.SetName(plus, PosAppStrings.PosQuantity + " +");
        plus.MinWidth = 48;
        var q = Ux.Section(PosAppStrings.PosQuantity);
        q.VerticalAlignment = VerticalAlignment.Center;
        var quantityRow = Ux.Split(q, Ux.Row(minus, _qty, plus));
        quantityRow.Margin = new(0, 12, 0, 0);
        body.Children.Add(quantityRow);
        // The frame's close action goes through the owner rather than calling `_onClosed`
        // directly.
        Content = PosSheet.Frame(item.Name, body, () => owner.CloseSheet(this), footer: _footer, wide: true);
        // Render must run after `_groups`, `_qty` and `_footer` exist, since it writes into all
        // three.
        Render();
    }

    public CdnMenuItem Item => _item;

    /// <summary>
    /// Enter always reports itself handled, even when the selection is invalid and nothing is
    /// added.
    /// </summary>
    public bool OnEnter() { if (Valid) Add(); return true; }
    public void OnClosed() => _onClosed();

    /// Required groups unanswered (or too many bases) hold the sale.
    bool Valid => ModifierGroups.Validate(_item.Modifiers, _modifiers, _prefixes).Count == 0;
    /// Item + chosen variants + chosen add-ons + prefixed modifiers.
    double UnitPrice => _item.Price
        + _variants.Sum(kv => _item.VariantGroups.FirstOrDefault(g => g.Id == kv.Key)
            ?.Variants.FirstOrDefault(v => v.Id == kv.Value)?.Price ?? 0)
        + _addons.Sum(id => _item.Addons.FirstOrDefault(a => a.Id == id)?.Price ?? 0)
        + ModifierGroups.Price(_item.Modifiers, _modifiers, _prefixes);

    /// <summary>
    /// At quantity 1, minus gives Max(1, 0) = 1, so it changes nothing but the footer refresh.
    /// Invariant culture keeps the digits the same in every locale.
    /// </summary>
    void StepQty(int d)
    {
        _quantity = Math.Max(1, _quantity + d);
        _qty.Text = _quantity.ToString(CultureInfo.InvariantCulture);
        RenderFooter();
    }

    /// <summary>
    /// A resource reference rather than a fixed value, so touch-target height follows the theme's
    /// "Pos.Size.Target" entry.
    /// </summary>
    static void OptionTarget(FrameworkElement el) => el.SetResourceReference(MinHeightProperty, "Pos.Size.Target");

    /// <summary>
    /// Variants and add-ons are copied, so later edits on this sheet cannot change what the
    /// callback received.
    /// </summary>
    void Add()
    {
        // Trimmed to valid picks: the bill never prices a dead base.
        var modifiers = ModifierGroups.Compact(_modifiers);
        _onAdd(
            new Dictionary<string, string>(_variants),
            [.. _addons],
            modifiers,
            ModifierGroups.CompactPrefixes(_item.Modifiers, modifiers, _prefixes),
            _quantity);
    }

    /// <summary>
    /// A zero price shows no suffix; a price of 1.5 shows two spaces, "+" and the formatted price.
    /// </summary>
    string Extra(double price) => price == 0 ? "" : "  +" + Ux.Price(price, _currency);

    /// <summary>
    /// Rebuilds every option control from `_item`; checked states come from the current selection,
    /// so a rebuild keeps the picks.
    /// </summary>
    void Render()
    {
        _groups.Children.Clear();
        // GroupName "v-" plus the group id lets WPF uncheck sibling radios, so only Checked needs
        // a handler.
        foreach (var g in _item.VariantGroups)
        {
            _groups.Children.Add(Header(g.Name));
            foreach (var v in g.Variants)
            {
                // Dead picks stay visible and labelled; the footer carries the
                // blocking warning so a locked confirm tells them why.
                var stopped = OptionAvailability.Stopped(v, _now);
                var radio = new RadioButton
                {
                    Content = OptionContent(v.Name + Extra(v.Price),
                        OptionAvailability.VariantKey(g.Id, v.Id), stopped),
                    GroupName = "v-" + g.Id,
                    IsChecked = _variants.GetValueOrDefault(g.Id) == v.Id,
                    VerticalContentAlignment = VerticalAlignment.Center,
                };
                OptionTarget(radio);
                AutomationProperties.SetName(radio, OptionName(v.Name, stopped));
                // The handler is attached after IsChecked is set in the initializer, so building
                // the radio does not fire RenderFooter.
                radio.Checked += (_, _) => { _variants[g.Id] = v.Id; RenderFooter(); };
                _groups.Children.Add(radio);
            }
        }
        // The add-on header appears only when the item has add-ons.
        if (_item.Addons.Count > 0)
        {
            _groups.Children.Add(Header(PosAppStrings.PosAddonsLabel));
            foreach (var a in _item.Addons)
            {
                var stopped = OptionAvailability.Stopped(a, _now);
                var cb = new CheckBox
                {
                    Content = OptionContent(a.Name + Extra(a.Price),
                        OptionAvailability.AddonKey(a.Id), stopped),
                    IsChecked = _addons.Contains(a.Id),
                    VerticalContentAlignment = VerticalAlignment.Center,
                };
                OptionTarget(cb);
                AutomationProperties.SetName(cb, OptionName(a.Name, stopped));
                // The guard stops a repeated Checked event from adding the same id twice.
                cb.Checked += (_, _) => { if (!_addons.Contains(a.Id)) _addons.Add(a.Id); RenderFooter(); };
                cb.Unchecked += (_, _) => { _addons.Remove(a.Id); RenderFooter(); };
                _groups.Children.Add(cb);
            }
        }
        // Cleared so RefreshGroup only ever finds controls from this render.
        _modUi.Clear();
        // Groups without options get no header, hint or `_modUi` entry.
        foreach (var g in _item.Modifiers.Where(m => m.Options.Count > 0))
        {
            var b = ModifierGroups.BoundsOf(g);
            _groups.Children.Add(Header(g.Name));
            var hint = new ContentControl { IsTabStop = false, Focusable = false };
            _groups.Children.Add(hint);
            var options = new List<(CdnModifierOption, ToggleButton, ContentControl)>();
            foreach (var o in g.Options)
            {
                // Single-pick reads as radios, menus' own habit.
                ToggleButton target = b.Max == 1
                    ? new RadioButton { GroupName = "m-" + g.Id } : new CheckBox();
                OptionTarget(target);
                target.VerticalContentAlignment = VerticalAlignment.Center;
                AutomationProperties.SetAutomationId(target, $"pos-modifier-option-{g.Id}-{o.Id}");
                AutomationProperties.SetName(target, OptionName(o.Name,
                    OptionAvailability.Stopped(o, _now)));
                // Click is used instead of Checked: Toggle decides the new picks and RefreshGroup
                // writes IsChecked back, so the control shows the rule's outcome rather than WPF's
                // own toggle.
                target.Click += (_, _) =>
                {
                    // A group with no entry yet is treated as an empty pick list.
                    _modifiers[g.Id] = ModifierGroups.Toggle(g,
                        _modifiers.GetValueOrDefault(g.Id) ?? [], o.Id, _prefixes);
                    RefreshGroup(g); RenderFooter();
                };
                _groups.Children.Add(target);
                var prefixes = new ContentControl { IsTabStop = false, Focusable = false };
                _groups.Children.Add(prefixes);
                options.Add((o, target, prefixes));
            }
            _modUi[g.Id] = new(hint, options);
            RefreshGroup(g);               // counter, locks, prefix rows
        }
        // Keeps the quantity text in step with `_quantity` after a rebuild.
        _qty.Text = _quantity.ToString(CultureInfo.InvariantCulture);
        RenderFooter();
    }

    /// A group's live state. Options update in place.
    void RefreshGroup(CdnModifierGroup g)
    {
        // Returns quietly for groups Render skipped, such as those without options.
        if (!_modUi.TryGetValue(g.Id, out var ui)) return;
        var b = ModifierGroups.BoundsOf(g);
        var picked = _modifiers.GetValueOrDefault(g.Id) ?? [];
        var rules = ModifierGroups.PrefixRules(g);
        // Picks prefixed "no" do not count toward the bounds. With Max 2 and picks A, B and C
        // where C is "no", the count is 2, so the group locks.
        var count = picked.Count(id => _prefixes.GetValueOrDefault(ModifierGroups.Key(g.Id, id)) != "no");
        // Only groups allowing more than one pick lock; single-pick groups are radios that swap
        // instead.
        var lockMore = b.Max is > 1 && count >= b.Max;
        var text = ModifierGroupHints.Hint(b, _locale, ModifierGroups.FreeCount(g));
        // The hint switches to the error tone while the count is below Min.
        ui.Hint.Content = Ux.Group("pos-modifier-hint-" + g.Id,
            count < b.Min ? ScreenTone.Error(text, "Garvora.Text.Caption") : Ux.Caption(text), text);
        foreach (var (o, target, prefixes) in ui.Options)
        {
            var on = picked.Contains(o.Id);
            var label = ModifierPrefixWords.Label(o.Name, on ? _prefixes.GetValueOrDefault(ModifierGroups.Key(g.Id, o.Id)) : null, _locale);
            target.Content = OptionContent(label + Extra(o.Price),
                OptionAvailability.ModifierKey(g.Id, o.Id), OptionAvailability.Stopped(o, _now));
            target.IsChecked = on;
            // A full group keeps its picked options enabled.
            target.IsEnabled = on || !lockMore;
            // A prefix row exists only for picked options in groups that have prefix rules;
            // otherwise it is cleared.
            if (!on || rules.Count == 0)
            {
                prefixes.Content = null;
                continue;
            }
            // Records the automation id of the focused prefix button before the row is replaced.
            var refocus = prefixes.Content is UIElement old && old.IsKeyboardFocusWithin
                ? (Keyboard.FocusedElement as DependencyObject)?.GetValue(AutomationProperties.AutomationIdProperty)
                    as string : null;
            // The row is rebuilt on every refresh so button highlights follow the current prefix.
            // Focus is handed back at Input priority, once the new buttons are in the tree.
            var created = PrefixRow(g, o, rules);
            prefixes.Content = created;
            // A rebuild drops focus; hand it back to the rebuilt twin.
            if (!string.IsNullOrEmpty(refocus) && created.Children.OfType<Button>()
                    .FirstOrDefault(b => AutomationProperties.GetAutomationId(b) == refocus) is { } again)
                Dispatcher.BeginInvoke(DispatcherPriority.Input, () => again.Focus());
        }
    }

    /// <summary>
    /// Holds a group's hint host and, per option, its toggle and prefix host, so RefreshGroup can
    /// update them in place.
    /// </summary>
    sealed record ModifierGroupUi(ContentControl Hint,
        List<(CdnModifierOption Option, ToggleButton Target, ContentControl Prefixes)> Options);
    readonly Dictionary<string, ModifierGroupUi> _modUi = new(StringComparer.Ordinal);

    /// <summary>
    /// Builds one button per prefix rule; the button whose code matches the option's current prefix
    /// is drawn Primary.
    /// </summary>
    WrapPanel PrefixRow(CdnModifierGroup g, CdnModifierOption o, IReadOnlyList<ModifierGroups.PrefixRule> rules)
    {
        var wrap = Ux.Wrap();
        wrap.Margin = new(28, 0, 0, 6);
        AutomationProperties.SetAutomationId(wrap, "pos-modifier-prefixes-" + g.Id + "-" + o.Id);
        AutomationProperties.SetName(wrap, o.Name);
        foreach (var rule in rules)
        {
            var on = _prefixes.GetValueOrDefault(ModifierGroups.Key(g.Id, o.Id)) == rule.Code;
            // The multiplier shows only when it is not 1 and the option has a price. A multiplier
            // of 2 on a priced option adds " ×2".
            var mult = rule.Multiplier != 1 && o.Price != 0 ? " ×" + rule.Multiplier.ToString(CultureInfo.InvariantCulture) : "";
            var b = Ux.Button(ModifierPrefixWords.Word(rule.Code, _locale) + mult,
                Ux.Id($"pos-modifier-prefix-{g.Id}-{o.Id}-{rule.Code}"), () =>
                {
                    // TogglePrefix returns a new map, which replaces `_prefixes` before the group
                    // and footer refresh.
                    _prefixes = ModifierGroups.TogglePrefix(_prefixes, g.Id, o.Id, rule.Code);
                    RefreshGroup(g); RenderFooter();
                }, on ? ButtonKind.Primary : ButtonKind.Normal);
            b.Margin = new(0, 0, 6, 6);
            wrap.Children.Add(b);
        }
        return wrap;
    }

    /// A stopped option keeps its place in the rulebook but is never presented
    /// as sellable; colour is not the only signal (Badge is the text).
    object OptionContent(string label, string key, bool stopped)
    {
        // Available options show the plain label string.
        if (!stopped) return label;
        var badge = ScreenTone.Error(OptionAvailability.Badge(_locale), "Garvora.Text.Caption");
        badge.Margin = new(8, 0, 0, 0);
        badge.VerticalAlignment = VerticalAlignment.Center;
        // The key makes the badge's automation id unique per variant, add-on or modifier option.
        AutomationProperties.SetAutomationId(badge, "pos-option-stopped-" + key);
        var name = Ux.Text(label, "Garvora.Text.Body");
        name.VerticalAlignment = VerticalAlignment.Center;
        return Ux.Row(name, badge);
    }

    /// <summary>
    /// Appends the badge text to the accessible name, so a screen reader also announces the stopped
    /// state.
    /// </summary>
    string OptionName(string name, bool stopped) =>
        stopped ? name + " · " + OptionAvailability.Badge(_locale) : name;

    /// <summary>
    /// A section heading with spacing that separates one option group from the next.
    /// </summary>
    static TextBlock Header(string text)
    {
        var t = Ux.Section(text);
        t.Margin = new(0, 10, 0, 2);
        return t;
    }

    /// <summary>
    /// The total is UnitPrice times quantity, so a unit price of 4.50 at quantity 3 shows 13.50.
    /// The button is disabled while Valid is false.
    /// </summary>
    void RenderFooter()
    {
        var add = Ux.Button(PosAppStrings.PosAddToTicket + " · " + Ux.Price(UnitPrice * _quantity, _currency),
            Ux.Id("item-add"), Add, ButtonKind.Primary, Valid);
        add.HorizontalAlignment = HorizontalAlignment.Stretch;
        add.MinHeight = 52;
        // Collects the stopped options in the current selection; with none, the footer holds only
        // the button.
        var stops = OptionAvailability.StoppedChoices(_item, _variants, _addons, _modifiers, _prefixes, _now);
        if (stops.Count == 0) { _footer.Content = add; return; }
        var warning = OptionAvailability.Warning(stops, _locale);
        var notice = Ux.Group("pos-option-stop-warning",
            ScreenTone.Error(warning, "Garvora.Text.Caption"),
            warning);
        notice.Margin = new(0, 0, 0, 8);
        // The warning sits above the button, so a disabled confirm comes with its reason.
        _footer.Content = new StackPanel { Children = { notice, add } };
    }
}
