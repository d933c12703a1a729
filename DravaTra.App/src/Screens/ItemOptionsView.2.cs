/*
 * Shows a menu item's choices in a sheet and reports the finished selection through a callback.
 * The constructor seeds default variant and modifier choices and builds the fixed info and
 * quantity frame. It then calls Render, which rebuilds every choice control from the state fields.
 * Variant and add-on events only refresh the footer, while modifier and prefix clicks rerun
 * Render. Add, reached from the footer button or OnEnter, hands _onAdd a new variant dictionary,
 * an add-on array, compacted modifier and prefix maps, and the quantity.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Garvora.Core.Orders;
using Garvora.Orders.Hall;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Catalog;

namespace DravaTra.App.Screens;

/// <summary>
/// The options of a dish: variant groups as radios with add-on prices, add-ons as
/// checkboxes, modifier groups chosen per group (radio when it caps at 1, checkbox
/// otherwise). Owns the mutable choice and hands a copy of it over on Add.
/// </summary>
public sealed class ItemOptionsView : UserControl, IPosSheet
{
    private readonly CdnMenuItem _item;
    private readonly string _currency;
    private readonly string _locale;
    /// <summary>
    /// The callback takes, in order: variant id by group id, add-on ids, option ids by modifier
    /// group id, prefixes, and quantity.
    /// </summary>
    private readonly Action<IReadOnlyDictionary<string, string>, IReadOnlyList<string>, IReadOnlyDictionary<string, IReadOnlyList<string>>,
        IReadOnlyDictionary<string, string>, int> _onAdd;
    private readonly Action _onClosed;

    private readonly Dictionary<string, string> _variants = new(StringComparer.Ordinal);
    private readonly List<string> _addons = new();
    private readonly Dictionary<string, IReadOnlyList<string>> _modifiers = new(StringComparer.Ordinal);
    /// <summary>
    /// Keys come from ModifierGroups.Key(groupId, optionId). The map is reassigned from
    /// TogglePrefix rather than edited in place.
    /// </summary>
    private IReadOnlyDictionary<string, string> _prefixes = new Dictionary<string, string>(StringComparer.Ordinal);
    /// <summary>
    /// Emptied and refilled on every Render, while the info panel that holds it stays in place.
    /// </summary>
    private readonly StackPanel _groups = new();
    /// <summary>
    /// Its content is swapped for a fresh Add button on each RenderFooter.
    /// </summary>
    private readonly ContentControl _footer = new() { IsTabStop = false, Focusable = false };
    private readonly TextBlock _qty = Ux.Text("1", "Garvora.Text.Title");
    /// <summary>
    /// StepQty keeps this at 1 or more.
    /// </summary>
    private int _quantity = 1;

    public ItemOptionsView(
        OrderTakingView owner,
        CdnMenuItem item,
        string currency,
        string locale,
        Action onShowInfo,
        Action<IReadOnlyDictionary<string, string>, IReadOnlyList<string>, IReadOnlyDictionary<string, IReadOnlyList<string>>,
            IReadOnlyDictionary<string, string>, int> onAdd,
        Action onClosed)
    {
        _item = item;
        _currency = currency;
        _locale = locale;
        _onAdd = onAdd;
        _onClosed = onClosed;

        // A group takes its first variant flagged default, else its first variant. A group with no
        // variants gets no entry and adds nothing to the price.
        foreach (var group in item.VariantGroups)
            if ((group.Variants.FirstOrDefault(v => v.IsDefault) ?? group.Variants.FirstOrDefault()) is { } first)
                _variants[group.Id] = first.Id;
        foreach (var (id, defaults) in ModifierGroups.Defaults(item.Modifiers))
            _modifiers[id] = defaults;

        var info = new StackPanel();
        // The info button appears only when a callback is supplied.
        if (onShowInfo is not null)
        {
            var infoButton = Ux.Button($"ⓘ {PosAppStrings.PosTakingDishInfo}", Ux.Id("pos-item-info"), onShowInfo);
            infoButton.HorizontalAlignment = HorizontalAlignment.Left;
            infoButton.Margin = new Thickness(0, 0, 0, 8);
            info.Children.Add(infoButton);
        }
        if (!string.IsNullOrWhiteSpace(item.Description))
        {
            var description = Ux.Muted(item.Description);
            description.Margin = new Thickness(0, 0, 0, 8);
            info.Children.Add(description);
        }
        info.Children.Add(_groups);

        _qty.MinWidth = 32;
        _qty.TextAlignment = TextAlignment.Center;
        _qty.VerticalAlignment = VerticalAlignment.Center;
        var less = Ux.Button("−", null, () => StepQty(-1));
        AutomationProperties.SetName(less, $"{PosAppStrings.PosQuantity} −");
        less.MinWidth = 48;
        var more = Ux.Button("+", null, () => StepQty(1));
        AutomationProperties.SetName(more, $"{PosAppStrings.PosQuantity} +");
        more.MinWidth = 48;
        var quantityLabel = Ux.Section(PosAppStrings.PosQuantity);
        quantityLabel.VerticalAlignment = VerticalAlignment.Center;
        var stepper = Ux.Split(quantityLabel, Ux.Row(less, _qty, more));
        stepper.Margin = new Thickness(0, 12, 0, 0);
        info.Children.Add(stepper);

        // Render runs after the frame exists, so _groups and _footer are already attached when
        // first filled.
        Content = PosSheet.Frame(item.Name, info, () => owner.CloseSheet(this), foot: _footer);
        Render();
    }

    public CdnMenuItem Item => _item;

    /// <summary>
    /// Enter is always reported as handled, even when an invalid choice adds nothing.
    /// </summary>
    public bool OnEnter()
    {
        if (Valid) Add();
        return true;
    }

    public void OnClosed() => _onClosed();

    /// <summary>
    /// Valid means Validate found no problems. It gates both Enter and the footer button.
    /// </summary>
    private bool Valid => ModifierGroups.Validate(_item.Modifiers, _modifiers, _prefixes).Count == 0;

    /// <summary>
    /// Ids with no matching variant or add-on count as 0. For example, base 8 + variant 1.5 +
    /// add-on 0.5 gives 10, plus the modifier price.
    /// </summary>
    private double UnitPrice => _item.Price
        + _variants.Sum(kv => _item.VariantGroups.FirstOrDefault(g => g.Id == kv.Key)?.Variants
            .FirstOrDefault(v => v.Id == kv.Value)?.Price ?? 0)
        + _addons.Sum(id => _item.Addons.FirstOrDefault(a => a.Id == id)?.Price ?? 0)
        + ModifierGroups.Price(_item.Modifiers, _modifiers, _prefixes);

    private void StepQty(int d)
    {
        // For example, at quantity 1 the minus button gives Max(1, 0) = 1, so the count stays at
        // 1.
        _quantity = Math.Max(1, _quantity + d);
        Render();
    }

    private void Add()
    {
        // The same compacted selection drives the prefix compaction, so both maps describe the
        // same options.
        var chosen = ModifierGroups.Compact(_modifiers);
        _onAdd(new Dictionary<string, string>(_variants), _addons.ToArray(), chosen,
            ModifierGroups.CompactPrefixes(_item.Modifiers, chosen, _prefixes), _quantity);
    }

    /// <summary>
    /// A free choice gets no suffix. A priced one gets two spaces, then "+" and the formatted
    /// price.
    /// </summary>
    private string Extra(double price) => price == 0 ? "" : $"  +{Ux.Price(price, _currency)}";

    /// <summary>Rebuilt in place on a structural change (radio/checkbox state has
    /// to be re-derived wholesale); a single radio checking its siblings off is
    /// left to WPF's GroupName bookkeeping.</summary>
    private void Render()
    {
        _groups.Children.Clear();

        foreach (var group in _item.VariantGroups)
        {
            _groups.Children.Add(Header(group.Name));
            foreach (var variant in group.Variants)
            {
                // Local copies, so each handler keeps its own group and variant.
                var g = group; var v = variant;
                var radio = new RadioButton
                {
                    Content = variant.Name + Extra(variant.Price),
                    GroupName = $"v-{group.Id}",
                    IsChecked = _variants.GetValueOrDefault(group.Id) == variant.Id,
                    MinHeight = 40,
                    VerticalContentAlignment = VerticalAlignment.Center,
                };
                // Only Checked is handled: the newly picked sibling's Checked overwrites the
                // group's entry.
                radio.Checked += (_, _) => { _variants[g.Id] = v.Id; RenderFooter(); };
                _groups.Children.Add(radio);
            }
        }

        if (_item.Addons.Count > 0)
        {
            _groups.Children.Add(Header(PosAppStrings.PosAddonsLabel));
            foreach (var addon in _item.Addons)
            {
                var check = new CheckBox
                {
                    Content = addon.Name + Extra(addon.Price),
                    IsChecked = _addons.Contains(addon.Id),
                    MinHeight = 40,
                    VerticalContentAlignment = VerticalAlignment.Center,
                };
                // The Contains check keeps an id from being listed twice.
                check.Checked += (_, _) => { if (!_addons.Contains(addon.Id)) _addons.Add(addon.Id); RenderFooter(); };
                check.Unchecked += (_, _) => { _addons.Remove(addon.Id); RenderFooter(); };
                _groups.Children.Add(check);
            }
        }

        // Groups without options are skipped entirely, header included.
        foreach (var group in _item.Modifiers.Where(m => m.Options.Count > 0))
        {
            var bounds = ModifierGroups.BoundsOf(group);
            var chosen = _modifiers.GetValueOrDefault(group.Id) ?? Array.Empty<string>();
            var rules = ModifierGroups.PrefixRules(group);
            // A chosen option whose prefix is "no" does not count toward the cap.
            var selectedCount = chosen.Count(id => _prefixes.GetValueOrDefault(ModifierGroups.Key(group.Id, id)) != "no");
            // The cap applies only when Max is above 1, because a single-choice group uses radios
            // that swap. For example, Max 3 with three chosen, one of them "no", gives a count of
            // 2, so the group is not full.
            var full = bounds.Max is > 1 && selectedCount >= bounds.Max;
            _groups.Children.Add(Header(group.Name));
            var hint = ModifierGroupHints.Hint(bounds, _locale, ModifierGroups.FreeCount(group));
            // Below the minimum, the hint is drawn with an explicit colour instead of the plain
            // caption style.
            _groups.Children.Add(Ux.Group($"pos-modifier-hint-{group.Id}",
                selectedCount < bounds.Min
                    ? Ux.Text(hint, "Garvora.Text.Caption", Ux.Rgb(0xDC2626u, 1), false, true)
                    : Ux.Caption(hint), hint));
            foreach (var option in group.Options)
            {
                var g = group;
                var o = option;
                var selected = chosen.Contains(option.Id);
                // A group capped at one uses radios that share a group name. Any other cap uses
                // checkboxes.
                ToggleButton control = bounds.Max == 1
                    ? new RadioButton { GroupName = $"m-{group.Id}" }
                    : new CheckBox();
                // Unselected options show no prefix, even if a stale entry remains in _prefixes.
                var prefix = selected
                    ? _prefixes.GetValueOrDefault(ModifierGroups.Key(group.Id, option.Id))
                    : null;
                control.Content = ModifierPrefixWords.Label(option.Name, prefix, _locale) + Extra(option.Price);
                control.IsChecked = selected;
                // Picking one more over the cap is refused.
                control.IsEnabled = selected || !full;
                control.MinHeight = 40;
                control.VerticalContentAlignment = VerticalAlignment.Center;
                AutomationProperties.SetAutomationId(control, $"pos-modifier-option-{group.Id}-{option.Id}");
                AutomationProperties.SetName(control, option.Name);
                // Click feeds ModifierGroups.Toggle, and the full Render then refreshes caps,
                // hints and prefix rows.
                control.Click += (_, _) =>
                {
                    _modifiers[g.Id] = ModifierGroups.Toggle(
                        g, _modifiers.GetValueOrDefault(g.Id) ?? Array.Empty<string>(), o.Id, _prefixes);
                    Render();
                };
                _groups.Children.Add(control);
                // Prefix buttons appear indented under an option only while it is selected.
                if (selected && rules.Count > 0)
                    _groups.Children.Add(PrefixRow(g, o, rules));
            }
        }

        // The quantity label is refreshed here because StepQty goes through Render.
        _qty.Text = _quantity.ToString(CultureInfo.InvariantCulture);
        RenderFooter();
    }

    private WrapPanel PrefixRow(CdnModifierGroup g, CdnModifierOption o, IReadOnlyList<ModifierGroups.PrefixRule> rules)
    {
        var row = Ux.Wrap();
        row.Margin = new Thickness(28, 0, 0, 6);
        AutomationProperties.SetAutomationId(row, $"pos-modifier-prefixes-{g.Id}-{o.Id}");
        AutomationProperties.SetName(row, o.Name);
        foreach (var rule in rules)
        {
            var rule2 = rule;
            var active = _prefixes.GetValueOrDefault(ModifierGroups.Key(g.Id, o.Id)) == rule.Code;
            // The multiplier suffix shows only for a priced option whose multiplier is not 1. For
            // example, a multiplier of 2 gives "word ×2".
            var word = ModifierPrefixWords.Word(rule.Code, _locale) + (rule.Multiplier != 1 && o.Price != 0
                ? " ×" + rule.Multiplier.ToString(CultureInfo.InvariantCulture) : "");
            var button = Ux.Button(word, Ux.Id($"pos-modifier-prefix-{g.Id}-{o.Id}-{rule.Code}"),
                () =>
                {
                    // Clicking a prefix goes through ModifierGroups.TogglePrefix, which returns
                    // the map that replaces _prefixes. A full Render then updates labels and caps.
                    _prefixes = ModifierGroups.TogglePrefix(_prefixes, g.Id, o.Id, rule2.Code);
                    Render();
                }, active ? ButtonKind.Primary : ButtonKind.Normal);
            button.Margin = new Thickness(0, 0, 6, 6);
            row.Children.Add(button);
        }
        return row;
    }

    private static TextBlock Header(string text)
    {
        var header = Ux.Section(text);
        header.Margin = new Thickness(0, 10, 0, 2);
        return header;
    }

    private void RenderFooter()
    {
        // Priced in the CTA itself — the customer sees exactly what the tap costs.
        var add = Ux.Button(
            $"{PosAppStrings.PosAddToTicket} · {Ux.Price(UnitPrice * _quantity, _currency)}",
            Ux.Id("item-add"), Add, ButtonKind.Primary, Valid);
        add.HorizontalAlignment = HorizontalAlignment.Stretch;
        add.MinHeight = 52;
        _footer.Content = add;
    }
}
