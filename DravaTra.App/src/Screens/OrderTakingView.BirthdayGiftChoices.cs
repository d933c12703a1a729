/*
 * Connects the order-taking screen to birthday-gift redemption and to the order-type and
 * service-mode choice controls. Giving a gift checks the blocking conditions and resolves the
 * reward to a line or whole-order discount. It then asks for confirmation and claims the reward
 * through the birthday model, passing a callback that applies the discount on the controller.
 * Removing a gift releases the claim with a callback that undoes that discount. The choice methods
 * pick a render style from the workspace look and from label widths measured against the menu
 * width, then build buttons whose picks go back to the controller.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using Garvora.Core.Models;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Design.Look;
using DravaTra.Design.Texts;
using DravaTra.Host;
using DravaTra.Taking;
using Garvora.UI.Controls;

namespace DravaTra.App.Screens;

/// <summary>
/// Toma de pedido.
/// </summary>
public sealed partial class OrderTakingView : UserControl
{
    // Dar un regalo de cumpleaños: se confirma en un diálogo y el rebaje lo
    // resuelve PosBirthdayGift.Resolve; aquí se conecta con el pedido.
    private async Task GiveBirthdayGiftAsync(BirthdayReward reward, int delta)
    {
        var t = this.BdayTexts;
        var bday = this.Bday;
        // The check gets five conditions: a submit in progress or a target order that is paid,
        // cancelled or completed; whether a customer is attached; a manual discount that is not
        // the birthday one; a coupon; and any line already carrying a loyaltyGift discount.
        var block = PosBirthdayGift.Blocked(
            _ui.Submitting || _ui.TargetOrder?.Status is "paid" or "cancelled" or "completed",
            _ui.Customer is not null,
            _ui.ManualDiscount is not null && bday.Applied is null,
            _ui.Coupon is not null,
            _ui.Lines.Any(l => l.LineDiscount?["loyaltyGift"] is not null));
        var blockText = PosBirthdayGift.BlockText(t, block);
        // A non-null block text means the gift cannot be given now, so it is flashed and nothing
        // else happens.
        if (blockText is not null) { this.Session.ShowFlash(blockText); return; }

        // Cancelled lines and companion lines are never candidates. Each candidate records whether
        // it already has a line discount, and its last flag is always false.
        var cand = _ui.Lines
            .Where(l => !PosLineMore.Cancelled(l) && !l.IsCompanion)
            .Select(l => new BirthdayGiftLine(l.LineId, l.ItemId, l.Quantity, l.GrossTotal,
                l.LineDiscount is not null, false))
            .ToList();
        var resolved = PosBirthdayGift.Resolve(reward, cand);
        if (!resolved.Ok)
        {
            // The refusal text names the reward's item, looked up with an empty id when the reward
            // has none.
            this.Session.ShowFlash(PosBirthdayGift.RefusalText(t, resolved.Refusal, BdayItemName(reward.ItemId ?? "")));
            return;
        }

        var gift = PosBirthdayGift.GiftText(t, reward, BdayItemName);
        var ok = await GarvoraDialogs.ShowAsync(this, new GarvoraDialog
        {
            Title = "🎂 " + t.ConfirmTitle,
            Content = GarvoraDialogs.Message(PosBirthdayTexts.Fill(t.ConfirmBody,
                ("gift", gift), ("when", PosBirthdayGift.WhenText(t, delta)))),
            PrimaryText = t.ConfirmOk,
            PrimaryTestId = Ux.Id("pos-birthday-confirm"),
        }.TestId("pos-birthday-confirm-sheet"));
        // The claim needs both the customer's phone and a location id, so a dismissed dialog or a
        // missing value ends the flow without a message.
        if (!ok || _ui.Customer?.Phone is not { } phone || BdayLocationId is not { } loc)
            return;

        // The active operator's name is preferred, with the signed-in user's name as the fallback.
        var operatorName = this.Session.Operator.Value.Operator?.Name ?? this.Session.Me.Value?.Name;
        // The claim passes dedup, period and reward into this callback, which applies the
        // discount. Returning null tells the claim that applying failed.
        var outcome = await bday.ClaimAsync(loc, phone, reward, _ui.TargetOrder?.OrderId, operatorName,
            async (dedup, period, rew) =>
            {
                // A line gift sets a comp discount on the resolved line, built from unit and line
                // gross. Otherwise a percentage rule becomes the check discount. The returned
                // record keeps either the line id or the rule, and RemoveBirthdayGiftAsync uses
                // the line id to decide what to undo.
                if (resolved.IsLine)
                {
                    var d = PosBirthdayGift.LineDiscount(resolved.Unit, resolved.LineGross, t.DiscountReason, dedup);
                    var set = await Ctl.SetLineCompAsync(resolved.LineId!, d);
                    return set.Ok ? new BirthdayGiftApplied(dedup, period, phone, rew, null, resolved.LineId) : null;
                }
                var rule = PosBirthdayGift.OrderRule(resolved.Pct, t.DiscountReason);
                var err = await Ctl.ApplyCheckDiscountAsync(rule);
                return err is null ? new BirthdayGiftApplied(dedup, period, phone, rew, rule, null) : null;
            });
        // Any outcome other than Applied or AlreadyGiven shows the failure text.
        this.Session.ShowFlash(outcome switch
        {
            BirthdayGiftOutcome.Applied => t.Applied,
            BirthdayGiftOutcome.AlreadyGiven => t.AlreadyGiven,
            _ => t.Failed,
        });
    }

    // Quitar el regalo: se pregunta y, si se confirma, se libera el canje.
    private async Task RemoveBirthdayGiftAsync(BirthdayGiftApplied a)
    {
        var t = this.BdayTexts;
        // Without a location id the release cannot be made, so the method returns before asking.
        if (BdayLocationId is not { } loc) return;
        if (!await GarvoraDialogs.ShowAsync(this, new GarvoraDialog
            {
                Title = t.RemoveTitle,
                Content = GarvoraDialogs.Message(t.RemoveBody),
                PrimaryText = t.RemoveOk,
                PrimaryTestId = Ux.Id("pos-birthday-remove-confirm"),
            }.TestId("pos-birthday-remove-sheet")))
            return;

        // The release is keyed by the phone, period and redeem reference stored when the gift was
        // applied. The callback undoes the discount on the order.
        var outcome = await Bday.ReleaseAsync(loc, a.Phone, a.Period, a.RedeemRef, false,
            async () =>
            {
                // A record without a line id came from an order-level gift, so the else branch
                // clears the check discount by passing null.
                if (a.LineId is { } lid)
                {
                    // Solo se suelta la línea si su rebaje sigue siendo el regalo.
                    if (_ui.Lines.FirstOrDefault(l => l.LineId == lid && PosBirthdayGift.IsGift(l.LineDiscount)) is not null)
                        await Ctl.SetLineCompAsync(lid, null);
                }
                else
                    await Ctl.ApplyCheckDiscountAsync(null);
            });
        // Only an Applied outcome counts as a successful removal.
        this.Session.ShowFlash(outcome == BirthdayGiftOutcome.Applied ? t.Removed : t.Failed);
    }

    // El tamaño de los chips se recalcula con cada cambio de tamaño y según la pantalla.
    private void ApplyChipTarget()
    {
        // The flag makes sure the SizeChanged handler is attached once. Without it, every resize
        // would add another handler.
        if (!_chipTargetWired)
        {
            _chipTargetWired = true;
            SizeChanged += (_, _) => ApplyChipTarget();
        }

        var touch = _shell.Window.AppTheme.Touch;
        // The themed size comes from the application resource when it is a double, otherwise 48
        // for touch and 36 otherwise. For example, a themed 54 in touch mode gives a scale of
        // 1.125, so a computed chip of 48 becomes 54.
        var themed = Application.Current?.TryFindResource("Pos.Size.Chip") is double v ? v : (touch ? 48 : 36);
        var scale = themed / (touch ? 48 : 36);
        var chip = Math.Round(PosChipTarget.Chip(touch, SystemParameters.PrimaryScreenWidth,
            SystemParameters.PrimaryScreenHeight) * scale);
        // Writing the same value again is skipped, so unchanged resizes leave the resource and the
        // help text alone.
        if (Resources["Pos.Size.Chip"] is double current && current == chip)
            return;
        Resources["Pos.Size.Chip"] = chip;
        // The chosen size is exposed through automation help text as "chip=N".
        AutomationProperties.SetHelpText(this, $"chip={chip}");
    }

    private PosChoiceTexts ChoiceTexts => PosChoiceTexts.ForLocale(this.Session.Locale);

    /// <summary>
    /// The expression is evaluated on each access, so every use calls Attach with the current
    /// controller, prefs-backed store and shift state.
    /// </summary>
    private PosChoiceHost ChoiceHost =>
        PosChoiceHost.Attach(Ctl, new PosPrefsChoiceStore(this.Session.Prefs), _shell.Models.Shift.State);

    private void SyncChoice()
    {
        var ui = Ctl.Taking.Value;
        var host = ChoiceHost;
        // The host is synced with the account key, location, device, workspace and operator sub,
        // each of which may be null.
        host.Sync(this.Session.Auth.Sessions.CacheAccountKey, ui.Location?.Id, this.Session.DeviceId,
            ui.View.Workspace.Workspace?.Id, this.Session.Operator.Value.Operator?.Sub);
        // Both callbacks read Ctl.Taking.Value when they are invoked, not when they are set, so
        // they follow later state changes.
        Ctl.ChoiceRemember = id => ChoiceViewOf(Ctl.Taking.Value, id).Remember;
        Ctl.ChoiceAutoTable = () =>
        {
            var now = Ctl.Taking.Value;
            // There is no auto-table target unless TakingScreen.OrderTypeOn reports true for O.
            if (!TakingScreen.OrderTypeOn(now, O))
                return null;
            return PosChoiceHost.AutoTableTarget(now.View.Workspace.Workspace, now.View.Screen.FormFactor);
        };
        // Stored choices are applied to the ticket only when TakeFresh returns true.
        if (host.TakeFresh())
            host.ApplyToFreshTicket();
    }

    private static PosChoiceView ChoiceViewOf(TakingUi ui, string id, bool? fitsSplit = null,
        string zoneRender = "row", bool? fitsPinned = null) =>
        PosChoiceHost.View(ui.View.Workspace.Workspace, ui.View.Screen.FormFactor, id, zoneRender, fitsSplit, null, fitsPinned);

    private PosChoiceView ChoiceView(string id, string label, bool? fitsPinned = null)
    {
        // Each computed view is recorded under its choice id before it is returned.
        var view = ChoiceViewOf(_ui, id, SplitFits(label), "row", fitsPinned);
        PosChoiceHost.Record(id, view);
        return view;
    }

    private bool? SplitFits(string label)
    {
        // The room is the menu width minus 24. When the menu is not yet laid out and the room is
        // zero or less, the fit is reported as unknown (null). For example, a 400-wide menu gives
        // 376 of room.
        var room = _menu.ActualWidth - 24;
        if (room <= 0)
            return null;
        var text = new FormattedText(label, CultureInfo.CurrentUICulture, FlowDirection,
            new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), FontSize, Brushes.Black,
            VisualTreeHelper.GetDpi(this).PixelsPerDip);
        // The label is measured in the control's own font at the current DPI, and 32 is added to
        // its width.
        return PosChoiceStyles.SplitFits(room, ChoiceTargetDip, text.WidthIncludingTrailingWhitespace + 32, LookInput);
    }

    private bool? PinnedFits(IReadOnlyList<string> pinnedLabels, string moreLabel, bool hasMore)
    {
        // Each label is measured the same way as in SplitFits. The "more" label is measured with
        // the dropdown arrow suffix attached.
        double W(string label) =>
            new FormattedText(label, CultureInfo.CurrentUICulture, FlowDirection,
                new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), FontSize, Brushes.Black,
                VisualTreeHelper.GetDpi(this).PixelsPerDip).WidthIncludingTrailingWhitespace + 32;

        var room = _menu.ActualWidth - 24;
        if (room <= 0)
            return null;
        return PosChoiceStep2.PinnedFits(room, ChoiceTargetDip, [.. pinnedLabels.Select(W)],
            W(moreLabel + "  ▾"), hasMore, LookInput);
    }

    /// <summary>
    /// The touch target is never smaller than the look's input floor.
    /// </summary>
    private double ChoiceTargetDip => Math.Max(ArrangeEdge, LookInput.Floor(false));

    private double ChoiceArrowDip => PosChoiceStyles.ArrowMinDip(LookInput);

    private List<PosChoiceItem> OrderTypeItems(string current)
    {
        // Dine-in and pickup are always offered. Delivery is offered only when DeliveryTypeChip
        // returns a chip, and it is selected by IsDeliveryTicket rather than by the current value.
        // Custom types follow, keyed by the value from PosOrderTypes.ChoiceValue.
        var items = new List<PosChoiceItem>
        {
            new("dine-in", PosAppStrings.OrderTypeDineIn, Ux.Id("pos-order-type-dine-in"), current == "dine-in", true),
            new("pickup", PosAppStrings.OrderTypePickup, Ux.Id("pos-order-type-pickup"), current == "pickup", true),
        };
        if (DeliveryTypeChip() is not null)
            items.Add(new PosChoiceItem("delivery", PosAppStrings.OrderTypeDelivery, Ux.Id("pos-order-type-delivery"),
                _ui.IsDeliveryTicket, true));
        foreach (var custom in TakingScreen.OrderTypeChoices(_ui))
        {
            var value = PosOrderTypes.ChoiceValue(custom.Base, custom);
            items.Add(new PosChoiceItem(value, custom.Name, Ux.Id("pos-order-type-custom-" + custom.Id),
                current == value, true));
        }
        return items;
    }

    private UIElement? OrderTypeChoice()
    {
        var current = TakingScreen.OrderTypeValue(_ui);
        var items = OrderTypeItems(current);
        // When no item is selected, the label falls back to the dine-in text.
        var label = items.FirstOrDefault(i => i.Selected)?.Label ?? PosAppStrings.OrderTypeDineIn;
        var t = ChoiceTexts;
        // Values are split into pinned and more groups from the workspace's raw "orderType" look,
        // taking the current value into account.
        var pv = PosChoiceStep2.PinnedView([.. items.Select(i => i.Value)],
            PosChoiceStep2.PinnedOf(PosChoiceHost.RawLook(_ui.View.Workspace.Workspace, _ui.View.Screen.FormFactor, "orderType")),
            current);
        var mc = pv.MoreCurrent;
        var moreLabel = mc is not null ? items.First(i => OrderTypeIsMoreCurrent(i, mc)).Label : null;
        var view = ChoiceView("orderType", label,
            PinnedFits([.. pv.Pinned.Select(v => OrderTypePinnedLabel(items, v))], moreLabel ?? t.More, pv.More.Count > 0));
        // A pinned style gives a chip row, split or sheet builds a toggle, and any other style
        // shows no control.
        if (view.Style == "pinned")
            return PinnedOrderType(items, pv, moreLabel, current, t);
        if (view.Style is not ("split" or "sheet"))
            return null;

        var spec = new PosChoiceSpec(Ux.Id("pos-order-type-toggle"), t.OrderType, label,
            PosChoiceStyles.IsNonBase(current, "dine-in"), items)
        {
            CurrentTestId = Ux.Id("pos-order-type-current"),
            MoreTestId = Ux.Id("pos-order-type-more"),
            ListTestId = Ux.Id("pos-order-type-list"),
            ArrowMinDip = ChoiceArrowDip,
            MinHeight = ChoiceTargetDip,
            Enabled = !_ui.Submitting,
        };
        if (view.Style != "split")
            return PosChoiceButtons.Sheet(spec, t, i => PickOrderType(i, current));
        return PosChoiceButtons.Split(spec, t, () => OrderTypeSplitToggle(current), i => PickOrderType(i, current));
    }

    private UIElement PinnedOrderType(List<PosChoiceItem> items, PosChoicePinnedView pv, string? moreCurrent,
        string current, PosChoiceTexts t)
    {
        // Pinned chips keep the pinned order. Delivery reuses the delivery chip when one exists.
        var pinned = pv.Pinned
            .Select(v => items.First(i => i.Value == v))
            .Select<PosChoiceItem, UIElement>(i =>
                i.Value == "delivery" && DeliveryTypeChip() is { } chip
                    ? chip
                    : OrderTypeChip(i.Label, i.Value, current, i.TestId))
            .ToList();
        // The more toggle shows the label of the current value when that value sits in the more
        // list, otherwise the generic More text. It is marked non-base only in that first case and
        // when the value differs from dine-in.
        var spec = new PosChoiceSpec(Ux.Id("pos-order-type-toggle"), t.OrderType, moreCurrent ?? t.More,
            moreCurrent is not null && PosChoiceStyles.IsNonBase(current, "dine-in"),
            [.. items.Where(i => pv.More.Contains(i.Value))])
        {
            // The current and more parts share one test id here, because the toggle itself is the
            // more button.
            CurrentTestId = Ux.Id("pos-order-type-more"),
            MoreTestId = Ux.Id("pos-order-type-more"),
            ListTestId = Ux.Id("pos-order-type-list"),
            ArrowMinDip = ChoiceArrowDip,
            MinHeight = ChoiceTargetDip,
            Enabled = !_ui.Submitting,
        };
        return PosChoiceButtons.Pinned(spec, t, pinned, moreCurrent, i =>
        {
            if (i.Value == "delivery")
            {
                // Picking delivery does nothing if the ticket is already delivery or a delivery
                // ticket cannot be started. Otherwise the view re-renders and the delivery editor
                // opens without being awaited.
                if (Ctl.Taking.Value.IsDeliveryTicket || !Ctl.StartDeliveryTicket(null, null))
                    return;
                QueueRender();
                _ = EditDeliveryAsync();
                return;
            }
            Ctl.ChooseOrderType(i.Value);
        });
    }

    private UIElement WithAutoTableMark(UIElement group)
    {
        // The undo mark appears only when the order type was set by auto-table and no existing
        // order is being edited.
        if (_ui.OrderTypeAutoFrom is null || _ui.TargetOrder is not null)
            return group;
        var label = OrderTypeItems(TakingScreen.OrderTypeValue(_ui)).FirstOrDefault(i => i.Selected)?.Label
            ?? PosAppStrings.OrderTypeDineIn;
        var mark = PosChoiceButtons.AutoMark(ChoiceTexts, ChoiceTexts.OrderType, label, ChoiceTargetDip,
            () => Ctl.UndoAutoTable());
        return new WrapPanel { Orientation = Orientation.Horizontal, Children = { group, mark } };
    }

    private UIElement? ServiceModeChoice()
    {
        // "table" maps to Table, and any other value maps to Counter.
        void Pick(PosChoiceItem item) =>
            SetServiceModeChip(item.Value == "table" ? PosServiceMode.Table : PosServiceMode.Counter);

        var table = ServiceMode == PosServiceMode.Table;
        var label = table ? PosAppStrings.PosModeTable : PosAppStrings.PosModeCounter;
        var view = ChoiceView("serviceMode", label);
        if (view.Style is not ("split" or "sheet"))
            return null;

        var t = ChoiceTexts;
        var items = new List<PosChoiceItem>
        {
            new("table", PosAppStrings.PosModeTable, Ux.Id("pos-service-mode-table"), table, true),
            new("counter", PosAppStrings.PosModeCounter, Ux.Id("pos-service-mode-counter"), !table, true),
        };
        // With no workspace default, the toggle is never highlighted as non-base.
        var baseMode = ServiceModeBase();
        var spec = new PosChoiceSpec(Ux.Id("pos-chip-service-mode"), t.ServiceMode, label,
            baseMode is not null && PosChoiceStyles.IsNonBase(table ? "table" : "counter", baseMode), items)
        {
            CurrentTestId = Ux.Id("pos-service-mode-current"),
            MoreTestId = Ux.Id("pos-service-mode-more"),
            ListTestId = Ux.Id("pos-service-mode-list"),
            ArrowMinDip = ChoiceArrowDip,
            MinHeight = ChoiceTargetDip,
            Enabled = !_ui.Submitting,
        };
        if (view.Style != "split")
            return PosChoiceButtons.Sheet(spec, t, Pick);
        // The split toggle callback always returns false.
        return PosChoiceButtons.Split(spec, t, () => false, Pick);
    }

    private string? ServiceModeBase()
    {
        var mode = _ui.View.Workspace.Workspace?.ServiceModeDefault;
        // Null and empty defaults both become null.
        return mode is { Length: > 0 } ? mode : null;
    }
}
