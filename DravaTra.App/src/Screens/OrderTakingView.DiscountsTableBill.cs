/*
 * Provides the order-taking screen's dialogs for the quantity multiplier, the manual check
 * discount with coupon entry, and per-line quantity, plus the printing of a table's pre-check
 * bill. Each dialog builds its content with the Ux helpers and shows a GarvoraDialog through
 * GarvoraDialogs.ShowAsync. Only a confirmed result is passed on to the controller (Ctl) or to the
 * _qtyArm multiplier state. The row builders read the current discount and coupon from _ui and
 * append rows to a caller's column. QueueRender asks for a redraw after local state changes, and
 * the _printingBill flag stops a second bill print from starting while one is running.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using Garvora.Core.Models;
using Garvora.Core.Support;
using Garvora.Orders.Bill;
using Garvora.Orders.Logic;
using Garvora.Orders.Taking;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Host;
using DravaTra.Money;
using DravaTra.Taking;
using Garvora.UI.Controls;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView : UserControl
{
    // ---- окно множителя кол-ва -------------------

    /// <summary>Окно множителя кол-ва (пресеты + ввод). Если множитель уже взведён, вызов снимает его;
    /// подтверждённый выбор взводит <see cref="_qtyArm"/> на строках чека.</summary>
    internal async Task OpenQtyMultiplierAsync()
    {
        // Assigned only after the dialog is confirmed with a usable value.
        int selected;
        // Works as a toggle: if a multiplier is already pending, the call disarms it and redraws,
        // and no dialog opens.
        if (_qtyArm.Pending is not null)
        {
            _qtyArm.Disarm();
            QueueRender();
            return;
        }

        PosSaleTexts st = SaleTexts;
        // Holds the last preset tapped. The button lambdas capture it, and it takes priority over
        // the typed text when the dialog is confirmed.
        int? picked = null;

        StackPanel col = Ux.Column(6);
        col.Children.Add(Ux.Caption(st.QtyBody));
        var presets = new WrapPanel();
        foreach (int n in PosQtyMultiplier.Presets)
        {
            // Each preset button captures its own value, so tapping "×n" records n.
            int preset = n;
            Button b = Ux.Button("×" + preset.ToString(CultureInfo.InvariantCulture),
                Ux.Id($"pos-qty-multiplier-{preset}"), () => { picked = preset; },
                ButtonKind.Normal, true);
            b.Margin = new Thickness(0, 0, 6, 6);
            b.MinWidth = 56;
            presets.Children.Add(b);
        }
        col.Children.Add(presets);
        // Accepts only digits, at most two characters; whether the text is a valid multiplier is
        // left to PosQtyMultiplier.Parse.
        TextBox input = Ux.Input(Ux.Id("pos-qty-multiplier-input"), st.QtyCustom,
            "", digits: true, maxLength: 2);
        ContentControl invalid = new();
        col.Children.Add(Ux.Labeled(st.QtyCustom, input));
        col.Children.Add(invalid);

        // Apply starts disabled and is enabled only by a preset tap or by typed text that parses.
        GarvoraDialog dlg = new GarvoraDialog
        {
            Title = st.QtyTitle,
            Content = col,
            PrimaryText = st.QtyApply,
            SecondaryText = st.Cancel,
            PrimaryTestId = Ux.Id("pos-qty-multiplier-apply"),
            SecondaryTestId = Ux.Id("pos-qty-multiplier-cancel"),
            IsPrimaryEnabled = false
        }.TestId("pos-qty-multiplier-sheet");
        input.TextChanged += (_, _) =>
        {
            // Once a preset has been tapped, Apply stays enabled even if the typed text does not
            // parse.
            dlg.IsPrimaryEnabled = picked != null || PosQtyMultiplier.Parse(input.Text) is not null;
            QueueRender();
        };
        // Tapping any preset enables Apply right away, without waiting for a text change.
        foreach (UIElement pb in presets.Children)
            ((Button)pb).Click += (_, _) => dlg.IsPrimaryEnabled = true;

        // Cancelling leaves the multiplier state untouched.
        if (!await GarvoraDialogs.ShowAsync(this, dlg))
            return;
        // A tapped preset wins over typed text: after tapping ×3 and typing 10, the value is 3. If
        // neither gives a number, nothing is armed.
        if ((picked ?? PosQtyMultiplier.Parse(input.Text)) is not int value)
            return;
        selected = value;
        // Arms the chosen multiplier against the check's current lines.
        _qtyArm.Arm(selected, _ui.Lines);
        QueueRender();
    }

    // ---- чековая скидка --

    /// <summary>Окно ручной скидки на чек: тип, пресеты, значение, превью, причина, купонный блок и снятие текущей скидки.
    /// Скидка сверх прав оператора требует подтверждения; применённая скидка пишется в журнал рисков.</summary>
    internal async Task OpenDiscountAsync()
    {
        // Collects the dialog's controls and state in one object. Its handlers are attached below,
        // and its Rule() result decides what gets applied.
        var sheet = new DiscountSheet();
        sheet.St = SaleTexts;
        sheet.Cur = _ui.Currency;
        sheet.Sym = CurrencySymbol(sheet.Cur);
        // BaseSum feeds both the approval check and the damage amount written to the risk log.
        sheet.BaseSum = _ui.CheckDiscountBase;
        PosCheckDiscountRule? current = _ui.ManualDiscount;
        // The operator's permissions decide whether the chosen discount needs approval.
        sheet.Perm = Session.Operator.Value.Permissions;
        // With no current discount, the sheet opens on type "pct". Otherwise it is prefilled with
        // the current rule's type, value and reason.
        sheet.Type = current?.Type ?? "pct";
        string? reason = current?.Reason;
        sheet.Removed = false;

        StackPanel col = Ux.Column(6);
        sheet.TypeRow = new ContentControl();
        sheet.PresetRow = new ContentControl();
        sheet.Value = Ux.Input(Ux.Id("pos-discount-value"), sheet.St.Discount,
            current is null ? "" : current.Value.ToString(CultureInfo.InvariantCulture), maxLength: 10);
        // Selecting everything on focus lets a new number replace the prefilled one.
        sheet.Value.GotKeyboardFocus += (_, _) => sheet.Value.SelectAll();
        sheet.Preview = Ux.Text("", "Garvora.Text.Body", null, true, true);
        sheet.OverLimit = new ContentControl();
        sheet.ReasonRow = new ContentControl();
        sheet.ReasonInput = Ux.Input(Ux.Id("pos-discount-reason"), sheet.St.DiscountReason,
            reason ?? "", maxLength: 120);
        col.Children.Add(sheet.TypeRow);
        col.Children.Add(sheet.PresetRow);
        col.Children.Add(sheet.Value);
        col.Children.Add(Ux.Group("pos-discount-preview", sheet.Preview, null));
        col.Children.Add(sheet.OverLimit);
        col.Children.Add(Ux.Labeled(sheet.St.DiscountReason, sheet.ReasonRow));
        col.Children.Add(sheet.ReasonInput);
        col.Children.Add(Ux.Divider());
        // The coupon block calls the controller on its own, so a coupon it applies stays applied
        // even if this dialog is then cancelled.
        col.Children.Add(CouponBlock());
        // The remove button appears only when a manual discount exists; it triggers sheet.Remove.
        if (current is not null)
        {
            Button remove = Ux.Button("✕ " + sheet.St.RemoveDiscount, Ux.Id("pos-discount-remove"), sheet.Remove,
                ButtonKind.Danger, true);
            remove.Margin = new Thickness(0, 8, 0, 0);
            col.Children.Add(remove);
        }

        sheet.Dlg = new GarvoraDialog
        {
            Title = sheet.St.Discount,
            Content = col,
            PrimaryText = sheet.St.ApplyLabel,
            SecondaryText = sheet.St.Cancel,
            PrimaryTestId = Ux.Id("pos-discount-apply"),
            SecondaryTestId = Ux.Id("pos-discount-cancel")
        }.TestId("pos-discount-sheet");
        // Handlers are attached after the dialog exists, and Refresh then fills the rows that
        // start out as empty placeholders.
        sheet.Value.TextChanged += sheet.OnValueChanged;
        sheet.ReasonInput.TextChanged += sheet.OnReasonChanged;
        sheet.Refresh();

        if (!await GarvoraDialogs.ShowAsync(this, sheet.Dlg))
            return;
        // When the sheet is marked removed, confirming clears the discount by passing null instead
        // of applying a rule.
        if (sheet.Removed)
        {
            string? removeFailure = await Ctl.ApplyCheckDiscountAsync(null);
            if (removeFailure != null) Session.ShowFlash(removeFailure);
            return;
        }

        // If the sheet yields no rule, the dialog closes with no change.
        PosCheckDiscountRule? picked = sheet.Rule();
        if (picked is null)
            return;
        ReceiptApproval? approval = null;
        // Approval is requested only when NeedsApproval says the rule exceeds the operator's
        // rights for this base sum. A null approval aborts without applying anything.
        if (PosCheckDiscount.NeedsApproval(sheet.Perm, picked, sheet.BaseSum))
        {
            approval = await _shell.Models.Operator.RequestApprovalAsync(ApprovalKind.CheckDiscount,
                PosCheckDiscount.Detail(picked, sheet.Sym), RemoteApprovalTicket.CheckDiscount(picked, sheet.BaseSum));
            if (approval is null)
                return;
            // The approver's id, ticket and name are copied onto the rule with a with-expression,
            // so the controller receives them together.
            picked = picked with
            {
                ApprovalBySub = approval.BySub,
                ApprovalTicket = approval.Ticket,
                ApprovedByName = approval.ByName
            };
        }

        // A non-null string is the controller's rejection reason. It is flashed, and no risk entry
        // is written.
        string? failure = await Ctl.ApplyCheckDiscountAsync(picked);
        if (failure != null)
        {
            Session.ShowFlash(failure);
            return;
        }

        // A risk entry is written only when the check has a location. The order number is sent
        // only when it is positive; otherwise it is null.
        LocationInfo? location = _ui.Location;
        if (location is not null)
        {
            OrderSummary? order = _ui.TargetOrder;
            Ctl.RecordRisk("manual_discount", location.Id,
                PosCheckDiscount.Damage(picked, sheet.BaseSum),
                PosCheckDiscount.Detail(picked, sheet.Sym),
                order?.OrderId,
                order is not null && order.OrderNumber > 0
                    ? order.OrderNumber.ToString(CultureInfo.InvariantCulture)
                    : null,
                null, TakingApprovals.ToTaking(approval), 0, null, null);
        }
    }

    /// <summary>Подпись процента периода меню — через <see cref="PosMenuPeriod"/>.</summary>
    private static string PosMenuPeriodLabel(double p) => PosMenuPeriod.PercentLabel(p);

    /// <summary>
    /// Adds the manual-discount row and then the coupon row. Each method adds nothing when it has
    /// nothing to show.
    /// </summary>
    private void ManualDiscountRow(StackPanel col)
    {
        ManualRuleRow(col);
        CouponRow(col);
    }

    /// <summary>Строка ручной скидки чека: подпись по режиму черновик/стол, сумма «−» и ✕ для снятия.</summary>
    private void ManualRuleRow(StackPanel col)
    {
        PosCheckDiscountRule? rule = _ui.ManualDiscount;
        // With no manual discount, no row is added.
        if (rule is null) return;
        PosSaleTexts st = SaleTexts;
        string sym = CurrencySymbol(_ui.Currency);
        // The reason, when present, is appended after " · " to the value label.
        string desc = PosCheckDiscount.ValueLabel(rule, sym) + (rule.Reason is null ? "" : " · " + rule.Reason);
        // Draft mode uses the order-line text. In both modes the "{value}" placeholder is replaced
        // with the description.
        string headline = (_ui.DraftMode ? st.DiscountOrderLine : st.DiscountLine).Replace("{value}", desc, StringComparison.Ordinal);
        var amt = Ux.Group("pos-check-discount-amount", Ux.Muted("−" + Ux.Price(_ui.ManualDiscountAmount, _ui.Currency)), null);
        // The removal runs without being awaited; RemoveDiscountAsync shows any failure itself.
        var x = Ux.IconButton("✕", st.RemoveDiscount, Ux.Id("pos-check-discount-remove"), () => _ = RemoveDiscountAsync());
        StackPanel right = Ux.Row(amt, x);
        DockPanel row = Ux.Split(Ux.Muted(headline), right);
        row.Margin = new Thickness(0, 12, 0, 0);
        // The group is given the headline as its label.
        col.Children.Add(Ux.Group("pos-check-discount", row, headline));
    }

    /// <summary>Снять ручную скидку чека; ошибка показывается вспышкой.</summary>
    private async Task RemoveDiscountAsync()
    {
        // Passing null clears the manual discount, the same call the discount dialog uses for
        // removal.
        string? failure = await Ctl.ApplyCheckDiscountAsync(null);
        if (failure != null) Session.ShowFlash(failure);
    }

    // ---- купоны -------------------

    /// <summary>Купонный блок окна скидки: поле кода, кнопка применения, итог и веер кодов
    /// <see cref="PosCouponPalette.Codes"/>. Тексты — <c>PosCouponTexts</c> по локали сессии.</summary>
    private UIElement CouponBlock()
    {
        // The coupon texts follow the session locale, not the receipt languages.
        PosCouponTexts ct = PosCouponTexts.ForLocale(Session.Locale);
        // The host itself takes no focus; each Rebuild swaps its whole content.
        ContentControl host = new() { IsTabStop = false, Focusable = false };
        // State shared by the local functions: checking is true while a request is outstanding,
        // result holds the outcome text once there is one, and code keeps the typed text across
        // rebuilds.
        bool checking = false;
        string? result = null;
        string code = "";

        // Rebuild recreates the whole column from the shared state rather than updating existing
        // controls. The reopen flag moves focus into the code box after a 400 ms delay.
        void Rebuild(bool reopen)
        {
            StackPanel col = Ux.Column(6);
            TextBox box = Ux.Input(Ux.Id("pos-coupon-code"), ct.FieldLabel, code,
                enabled: result == null && !checking, maxLength: 64);
            Button apply = Ux.Button(ct.ApplyButton, Ux.Id("pos-coupon-apply"), () => _ = Apply(), ButtonKind.Primary);
            // Apply needs an idle block, no result yet, and non-blank text: for "  " the button
            // stays disabled.
            apply.IsEnabled = !checking && result == null && code.Trim().Length > 0;
            box.TextChanged += (_, _) =>
            {
                // Storing the text here lets the next Rebuild refill the box.
                code = box.Text;
                apply.IsEnabled = !checking && result == null && code.Trim().Length > 0;
            };
            col.Children.Add(Ux.Labeled(ct.FieldLabel, box));
            col.Children.Add(apply);
            if (result != null) col.Children.Add(Ux.Muted(result));
            col.Children.Add(Ux.Divider());
            col.Children.Add(Ux.Caption(ct.BrowserLabel));
            var wrap = new WrapPanel();
            foreach (string c in PosCouponPalette.Codes)
            {
                // Each palette code goes through PickCode's checks rather than being applied
                // directly.
                Button b = Ux.Button(c, Ux.Id($"pos-coupon-{c}"), () => _ = PickCode(c), ButtonKind.Normal, true);
                b.Margin = new Thickness(0, 0, 6, 6);
                wrap.Children.Add(b);
            }
            col.Children.Add(wrap);
            host.Content = col;
            if (reopen) FocusAfter(400, () => { box.Focus(); Keyboard.Focus(box); });
        }

        // Подбор кода из веера: проверка текущего кода, разрешение выбранного и выбор источника кодов.
        async Task PickCode(string picked)
        {
            // Picks are ignored once an outcome has been shown.
            if (result != null) return;
            // Each of the checks below returns an error text or null. The first non-null text is
            // flashed and stops the pick.
            string? now = await Ctl.CouponCodeNowAsync(default);
            if (now != null) { Session.ShowFlash(now); return; }
            string? resolved = await Ctl.ResolveCouponCodeAsync(picked, default);
            if (resolved != null) { Session.ShowFlash(resolved); return; }
            // Relies on the check having both a location and a target order at this point.
            var load = PosTicketCoupon.FinderLoad(_ui.Location!.Provider, _ui.DatabaseId, PosCouponCode.KeyFor(_ui.TargetOrder!.LocationId), PosOrderController.IgnoreCoupons);
            // Two code lookups run, one keyed by the session database id and one by load.Fallback.
            // FinderChoice combines them into one outcome.
            PosTicketCoupon.FindOutcome fo = PosTicketCoupon.FinderChoice(load,
                await Ctl.EnsureCouponCodesAsync(load.Provider, load.Key, raceDbId: _ui.DatabaseId, default),
                await Ctl.EnsureCouponCodesAsync(load.Provider, load.Key, raceDbId: load.Fallback, default));
            // A race between the lookups is reported with ChangedBeforeResult and the pick is
            // dropped.
            if (fo.RaceProblem) { Session.ShowFlash(ct.ChangedBeforeResult); return; }
            string? wrongCode = PosTicketCoupon.ChoiceWrongCode(fo.Choice, picked);
            if (wrongCode != null) { Session.ShowFlash(wrongCode); return; }
            // Одно нажатие выбирает код и сразу применяет его.
            code = picked;
            await Apply();
        }

        async Task Apply()
        {
            // The code is trimmed, and blank text does nothing.
            string c = code.Trim();
            if (c.Length == 0) return;
            // Setting checking before the rebuild disables the box and the button while the
            // request runs.
            checking = true;
            Rebuild(false);
            string? rejected = null;
            try
            {
                // Null means the coupon was accepted; otherwise the string says why it was
                // rejected.
                rejected = await Ctl.ApplyCouponAsync(c);
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                // Any other exception's message is shown as the rejection text.
                rejected = ex.Message;
            }
            finally
            {
                // Cleared in finally so the block is never left stuck in the checking state.
                checking = false;
            }
            if (rejected != null)
            {
                // The rejection is shown inside the block, and the non-null result keeps further
                // entry locked.
                result = $"{ct.RedeemedHeader} — {rejected}";
                Rebuild(false);
                return;
            }
            // On success, "done" is shown after a 400 ms pause. The rebuild is skipped if the host
            // is no longer visible, for example after the dialog has closed.
            result = ct.Done;
            await Task.Delay(400);
            if (!host.IsVisible) return;
            Rebuild(false);
        }

        // The first build, before the host is returned into the dialog layout.
        Rebuild(false);
        return host;
    }

    /// <summary>Строка применённого купона: «Купон · код» и сумма «−».</summary>
    private void CouponRow(StackPanel col)
    {
        PosAppliedCoupon? app = _ui.Coupon;
        // No row is added without a coupon or when the coupon's order amount is zero or less.
        if (app == null || _ui.CouponOrderAmount <= 0) return;
        DockPanel row = Ux.Split(
            Ux.Muted(PosCouponTexts.ForLocale(Session.Locale).Label + (app.Code.Length > 0 ? " · " + app.Code : "")),
            Ux.Muted("−" + Ux.Price(_ui.CouponOrderAmount, _ui.Currency)));
        row.Margin = new Thickness(0, 12, 0, 0);
        col.Children.Add(row);
    }

    /// <summary>Кнопка кол-ва строки чека: по нажатию открывает окно кол-ва строки.</summary>
    private Button LineQtyButton(TicketLine line, TextBlock number)
    {
        var btn = new Button
        {
            Content = number,
            Padding = new Thickness(6, 0, 6, 0),
            MinWidth = 32
        };
        // Resource references keep the style and height linked to the current theme resources.
        btn.SetResourceReference(FrameworkElement.StyleProperty, "Pos.Button.Quiet");
        btn.SetResourceReference(FrameworkElement.MinHeightProperty, "Pos.Size.Step");
        // The automation id includes the line id, so every line's button can be found separately.
        AutomationProperties.SetAutomationId(btn, Ux.Id("pos-line-qty-" + line.LineId));
        AutomationProperties.SetName(btn, PosAppStrings.PosQuantity);
        // The returned task is discarded, not awaited.
        btn.Click += (_, _) => OpenLineQtyAsync(line);
        return btn;
    }

    /// <summary>Окно кол-ва строки (<see cref="LineQtyButton"/>): введённое кол-во переводится в дельту
    /// и передаётся контроллеру.</summary>
    internal async Task OpenLineQtyAsync(TicketLine line)
    {
        PosSaleTexts st = SaleTexts;
        // Prefilled with the current quantity; accepts decimal input of up to three characters.
        TextBox input = Ux.Input(Ux.Id("pos-line-qty-input"), PosAppStrings.PosQuantity,
            QtyFormat.FormatQty(line.Quantity), decimalInput: true, maxLength: 3);
        ContentControl invalid = new();
        var col = Ux.Column(6, input, invalid);
        GarvoraDialog dlg = new GarvoraDialog
        {
            Title = st.LineQtyTitle.Replace("{name}", line.Name, StringComparison.Ordinal),
            Content = col,
            PrimaryText = st.Done,
            SecondaryText = st.Cancel,
            PrimaryTestId = Ux.Id("pos-line-qty-apply")
        }.TestId("pos-line-qty-sheet");
        input.TextChanged += (_, _) => QueueRender();
        // Focusing and selecting on Loaded lets the operator type over the old quantity straight
        // away.
        input.Loaded += (_, _) =>
        {
            input.Focus();
            Keyboard.Focus(input);
            input.SelectAll();
        };
        if (!await GarvoraDialogs.ShowAsync(this, dlg))
            return;
        // Text that does not parse to a whole number closes the dialog with no change.
        if (PosQtyMultiplier.ParseLine(input.Text) is not int target)
            return;
        // The controller gets a change relative to the current quantity, not the target itself. A
        // zero delta makes no call.
        int delta = PosQtyMultiplier.LineDelta(line.Quantity, target);
        if (delta != 0)
            Ctl.ChangeLineQty(line.LineId, delta);
    }

    /// <summary>Печать пречека выбранного чека стола. <paramref name="pick"/> — выбрать принтер вручную;
    /// иначе выбор принтера зависит от настройки устройства. Успешная печать отмечается на мониторе
    /// и в контроллере.</summary>
    private async Task PrintTableBillAsync(bool pick = false)
    {
        // A second tap during printing is logged and flashed and does nothing else; the flag is
        // cleared in finally.
        if (_printingBill)
        {
            BillStep("счёт: печать уже идёт — повторное касание пропущено");
            Session.ShowFlash(PosAppStrings.BillPrinting);
            return;
        }

        OrderSummary? order = _ui.TargetOrder;
        // Only a saved order can be printed.
        if (order is null)
        {
            BillProblem("no-order", "в чеке нет сохранённого счёта");
            Session.ShowFlash(PosAppStrings.BillLoadFailed);
            return;
        }
        // In draft mode a check that still has unsent lines is not printed.
        if (_ui.DraftMode && _ui.Lines.Count > 0)
        {
            BillStep($"счёт {order.OrderId}: в чеке неотправленные позиции ({_ui.Lines.Count}) — печать не начата");
            Session.ShowFlash(PosAppStrings.ServiceGuestPayUnsent);
            return;
        }

        // The printer picker opens when the caller asks for it or when the device preference
        // AskOnPrecheck is set for the order's location.
        bool picked = pick || Session.Prefs.DevicePrinter(order.LocationId).AskOnPrecheck;
        BillStep($"счёт {order.OrderId}: печать (выбор принтера: {(picked ? "да" : "нет")})");
        PrinterPick? pick2 = null;
        if (picked)
        {
            try
            {
                // Picker errors other than cancellation are reported and stop the print;
                // cancellation is not caught here.
                pick2 = await PrinterPickView.PickAsync(this, Session, order.LocationId, null, "pos.precheck");
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                BillProblem("printer-pick", ex.Message, ex);
                Session.ShowFlash(PosAppStrings.BillPrintFailed(ex.Message));
                return;
            }
            // A null pick means the picker was closed without a choice, so nothing is printed.
            if (pick2 is null)
            {
                BillStep("счёт " + order.OrderId + ": окно выбора принтера закрыто без выбора");
                return;
            }
            BillStep("счёт " + order.OrderId + ": выбран " + (pick2.Target is { } t
                ? "принтер " + t.DeviceId + (string.IsNullOrEmpty(t.BridgeId) ? "" : " моста " + t.BridgeId)
                : "чековый принтер моста (по роли)"));
        }
        PrintDocApplied printDoc = PosGuestPaper.Applied(Session, "pos.precheck",
            order.LocationId, PosGuestPaper.Channel(order));
        // A null target is logged below as printing "by role".
        PrinterTarget? target = PosBillPrinters.PrecheckTarget(Session, order.LocationId, picked, pick2?.Target, printDoc);
        // The flag is set only after every early exit above, so none of those can leave it set.
        _printingBill = true;
        Session.ShowFlash(PosAppStrings.BillPrinting);
        using var touch = PosPrintTouch.Begin();
        try
        {
            PosViewSettings view = Session.Controller.ViewFor(order.LocationId);
            ReceiptLang.Langs langs = PosGuestPaper.Langs(Session, order, printDoc);
            // Replaces printDoc with the version returned for this target before the document is
            // built.
            printDoc = await PosGuestPaper.WithCapsAsync(Session, printDoc, target, Session.Life);
            // A null bill ends the print; the finally block still clears the flag.
            BillData? bill = await Ctl.TableBillAsync(order, Session.Life, langs, Session.Locale);
            if (bill is null)
            {
                BillProblem("bill-load", "счёт не прочитан");
                Session.ShowFlash(PosAppStrings.BillLoadFailed);
                return;
            }
            BillStep("счёт " + order.OrderId + ": состав — " + (Ctl.PaperSource ?? "?"));
            // shown is the session's own pre-check text and is passed to the printer call, while
            // paper goes through the receipt-language selection and is used in the printed
            // document.
            PrecheckText shown = Session.PrecheckText();
            PrecheckText paper = ReceiptLang.PaperText(langs, Session.PrecheckText);
            string? billCodeLabel = OrdersStrings.Table.Get("BillCodeCaption", langs.Primary);
            // When a second receipt language exists, its caption is combined with the primary one.
            billCodeLabel = ReceiptLang.DualBlock(billCodeLabel,
                langs.Second is { } s2 ? OrdersStrings.Table.Get("BillCodeCaption", s2) : null);
            BillCodeLine billCode = BillCodeLine.Of(
                printDoc.Block("billCode", view?.PrecheckBillCode ?? false), order.OrderId, billCodeLabel);
            ReceiptBranding branding = PosGuestPaper.Branding(Session, order.LocationId, printDoc);
            PayQrLine payQr = await PosGuestPaper.PayQrAsync(Session, order, branding, langs);
            // Captured in UTC for the monitor mark; the paper itself is stamped with local time.
            DateTimeOffset now = DateTimeOffset.UtcNow;
            PrintDocument doc = GuestPaper.Precheck(bill, paper, BillTime.Paper(DateTimeOffset.Now), branding,
                PosGuestPaper.Channel(order), langs, billCode, order.LocationId,
                PosGuestPaper.TipPresets(Session, order.LocationId),
                payQr, true, printDoc);
            doc = PosPaperDocs.BillFill(doc, printDoc, branding, PosGuestPaper.Channel(order), paper, langs);
            PrecheckOutcome pout = await PosGuestPaper.PrintAsync(
                Session, printDoc, order.LocationId, doc, PrecheckPrinter.NewOpId(),
                shown, "precheck", target, Session.Life);
            // A failed outcome is logged as a problem; every other outcome is logged with its type
            // name and printer.
            if (pout is PrecheckOutcome.Failed pf)
                BillProblem("print", pf.Reason);
            else
                BillStep($"счёт {order.OrderId}: итог печати {pout.GetType().Name}{(target is { } tt ? " · принтер " + tt.DeviceId : " · по роли")}");
            // Outcomes without their own text fall back to the "printed" message.
            string text = pout switch
            {
                PrecheckOutcome.Fiscal => PosAppStrings.BillPrintedOnRegister,
                PrecheckOutcome.Queued => PosAppStrings.BillPrintQueued,
                PrecheckOutcome.Failed f => PosAppStrings.BillPrintFailed(f.Reason),
                _ => PosAppStrings.BillPrintedOk
            };
            // Only outcomes that report IsPrinted are marked on the monitor. The timestamp is
            // ISO-8601 UTC with milliseconds and a Z suffix.
            if (pout.IsPrinted)
            {
                string at = now.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);
                try
                {
                    SignalResult mark = await Session.Monitor.MarkPrecheckPrintedAsync(order, at);
                    // A failed mark replaces the flash text; the controller is told about the
                    // pre-check only after a successful mark.
                    if (!mark.Success)
                        text = PosAppStrings.BillPrecheckMarkFailed(mark.Error ?? "—");
                    else
                        Ctl.NotePrecheck(order.OrderId, at);
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    Session.Log.Warn("bill", "отметка пречека", ex);
                    text = PosAppStrings.BillPrecheckMarkFailed(ex.Message);
                }
            }
            Session.ShowFlash(text);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Any later non-cancellation failure is logged as a precheck problem and flashed.
            BillProblem("precheck", ex.Message, ex);
            Session.ShowFlash(PosAppStrings.BillPrintFailed(ex.Message));
        }
        finally
        {
            // Always cleared, so the next tap can print again.
            _printingBill = false;
        }
    }

}
