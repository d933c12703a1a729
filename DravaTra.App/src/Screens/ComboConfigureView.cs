/*
 * Shows a modal sheet for choosing one item per combo slot and returns the choice as a map from
 * slot id to item id, or null if the sheet is not confirmed. The draft map starts from
 * PosComboConfigure.Defaults. Every chip click edits the draft and calls Render, which rebuilds
 * the whole body and then refreshes the dialog's caption price and confirm state. Blocked choices
 * stay visible but disabled, with the reason shown in a tooltip, in help text and as a hint line.
 * Confirmation is allowed only while PosComboConfigure.Missing reports nothing.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using Garvora.Core.Models;
using Garvora.Orders.Hall;
using DravaTra.App.Session;
using DravaTra.App.Ui;
using DravaTra.OrderKitchen;
using DravaTra.Taking;
using Garvora.UI.Controls;

namespace DravaTra.App.Screens;

/// <summary>
/// «Настроить набор» — выбор позиций по слотам набора. Недоступный выбор не нажимается,
/// причина видна рядом и в подсказке.
/// </summary>
internal static class ComboConfigureView
{
    /// <summary>
    /// Показывает диалог. <paramref name="previous"/> — прежний выбор, когда набор уже в заказе; без
    /// <paramref name="adding"/> это правка набора. <paramref name="blocked"/> возвращает не <c>null</c>, если
    /// <c>itemId</c> выбрать нельзя: тогда выбор недоступен, а обязательный слот без выбора не даёт подтвердить.
    /// </summary>
    public static async Task<IReadOnlyDictionary<string, string>?> ShowAsync(DependencyObject anchor,
        CdnMenuItem combo, IReadOnlyList<OrderComboSelection>? previous,
        Func<string, PosComboBlock?> blocked, Func<string, string> nameOf, string currency,
        PosKitchenTexts t, bool adding = false)
    {
        var slots = PosComboSuggest.SlotsOf(combo.ComboSlots);
        // Keys compare ordinally, so slot ids that differ only in case are separate entries.
        var draft = new Dictionary<string, string>(PosComboConfigure.Defaults(slots, previous, blocked), StringComparer.Ordinal);
        // Edit mode needs an earlier selection and adding unset; it only switches the caption from
        // Add to Save.
        var edit = previous is not null && !adding;
        var body = new ContentControl { IsTabStop = false };
        body.Focusable = false;
        // The dialog is still null during the first Render, so that pass skips the caption
        // refresh; the initializer below sets those values itself.
        GarvoraDialog? dialog = null;
        // Render rebuilds every card from scratch on each change, and each click handler captures
        // its own slot id and item id.
        void Render()
        {
            var col = Ux.Column(14);
            foreach (var slot in slots)
            {
                var id = slot.Id;
                var required = PosComboSuggest.SlotRequired(slot);
                var name = string.IsNullOrWhiteSpace(slot.Name) ? t.ComboTitle : slot.Name;
                var head = new WrapPanel();
                head.Children.Add(Ux.Section(name));
                var mark = Ux.Muted(" · " + (required ? t.ComboRequired : t.ComboOptional));
                mark.VerticalAlignment = VerticalAlignment.Center;
                head.Children.Add(mark);
                var line = new WrapPanel();
                // A slot with no draft entry leaves chosen null, which marks the None chip of an
                // optional slot as selected.
                draft.TryGetValue(id, out var chosen);
                if (!required)
                    line.Children.Add(Ux.Chip(t.ComboNone, string.IsNullOrEmpty(chosen),
                        Ux.Id("pos-combo-none-" + id), () => { draft.Remove(id); Render(); }));
                // Каталог бывает кривой: выбор с пустым itemId — не кнопка.
                var choices = (slot.Choices ?? []).Where(c => !string.IsNullOrEmpty(c.ItemId)).ToList();
                var hints = new List<string>();
                foreach (var c in choices)
                {
                    var itemId = c.ItemId;
                    var block = blocked(itemId);
                    var delta = PosComboSuggest.ChoiceDelta(slot, itemId);
                    // The surcharge shows only when it is non-zero, with an explicit sign; for
                    // example, a delta of -50 appends two spaces, a minus sign and the price of
                    // 50.
                    var chip = Ux.Chip(nameOf(itemId) + (delta != 0 ? "  " + (delta > 0 ? "+" : "−") + Ux.Price(Math.Abs(delta), currency) : ""),
                        chosen == itemId, Ux.Id("pos-combo-choice-" + id + "-" + itemId), () => { draft[id] = itemId; Render(); });
                    if (block is not null)
                    {
                        var why = BlockText(t, block.Value);
                        chip.IsEnabled = false;
                        chip.ToolTip = why;
                        // WPF does not show tooltips on disabled elements by default, so the block
                        // reason would stay hidden without this.
                        ToolTipService.SetShowOnDisabled(chip, true);
                        AutomationProperties.SetHelpText(chip, why);
                        hints.Add(nameOf(itemId) + " — " + why);
                    }
                    line.Children.Add(chip);
                }
                var group = Ux.Column(4, head, line);
                // Слот пуст, если доступного выбора в нём нет.
                if (choices.Count == 0 || choices.All(c => blocked(c.ItemId) is not null))
                    group.Children.Add(Ux.Group("pos-combo-slot-empty-" + id,
                        ScreenTone.Error(t.ComboSlotEmpty, "Garvora.Text.Caption"), t.ComboSlotEmpty));
                else if (required && (string.IsNullOrEmpty(chosen) || blocked(chosen) is not null))
                    group.Children.Add(Ux.Group("pos-combo-slot-missing-" + id,
                        ScreenTone.Toned(t.ComboMissing, "Pos.WarningText", "Garvora.Text.Caption"), t.ComboMissing));
                foreach (var h in hints) group.Children.Add(Ux.Muted(h));
                var card = new UserControl { Content = group, IsTabStop = false };
                card.Focusable = false;
                AutomationProperties.SetAutomationId(card, Ux.Id("pos-combo-slot-" + id));
                AutomationProperties.SetName(card, name);
                col.Children.Add(card);
            }
            body.Content = new ScrollViewer { Content = col, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, MaxHeight = 560 };
            if (dialog is not null)
            {
                dialog.PrimaryText = PrimaryCaption();
                dialog.IsPrimaryEnabled = PosComboConfigure.Missing(slots, draft, blocked).Count == 0;
            }
        }
        string PrimaryCaption()
        {
            // The price is the combo's base price plus the draft's surcharge; for example, 450
            // plus 60 gives a caption ending in the price of 510.
            var price = combo.Price + PosComboConfigure.DraftSurcharge(slots, draft);
            return (edit ? t.ComboSave : t.ComboAdd) + " · " + Ux.Price(price, currency);
        }
        Render();
        dialog = new GarvoraDialog
        {
            Title = "🍔 " + combo.Name,
            Content = body,
            PrimaryText = PrimaryCaption(),
            SecondaryText = t.Cancel,
            IsPrimaryEnabled = PosComboConfigure.Missing(slots, draft, blocked).Count == 0,
            PrimaryTestId = Ux.Id("pos-combo-confirm"),
            SecondaryTestId = Ux.Id("pos-combo-cancel"),
            BeforePrimary = () => PosComboConfigure.Missing(slots, draft, blocked).Count == 0,
        };
        // On confirm, the live draft dictionary itself is returned.
        return await GarvoraDialogs.ShowAsync(anchor, dialog.TestId("pos-combo-sheet")) ? draft : null;
    }

    /// <summary>
    /// Any value other than the three listed, including RuMarking, maps to the marking text.
    /// </summary>
    public static string BlockText(PosKitchenTexts t, PosComboBlock b) => b switch
    {
        PosComboBlock.Missing => t.BlockMissing,
        PosComboBlock.Unavailable => t.BlockUnavailable,
        PosComboBlock.RuAlcohol => t.BlockRuAlcohol,
        _ => t.BlockRuMarking,
    };
}
