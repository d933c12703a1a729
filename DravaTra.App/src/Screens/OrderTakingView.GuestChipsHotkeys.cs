using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DravaTra.App.Screens;
using DravaTra.App.Session;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Host;
using DravaTra.Scan;
using DravaTra.Taking;
using Garvora.UI.Controls;
using Garvora.UI.Input;

namespace DravaTra.App.Screens;

/// <summary>
/// Taking side (web §9): the staff handoff order — menu grid + ticket + modifier sheet + notes sheet + submit command —
/// under the desktop rails, ported onto the shared <see cref="TakingUi"/> decision rather than duplicating cart, quota, package or hold rules.
/// </summary>
public sealed partial class OrderTakingView : UserControl
{
    /// <summary>Padding-only squeeze (see PaymentView.Tight): keeps content_widths tolerant rules live on a narrow tile.</summary>
    private static UIElement Tight(UIElement el)
    {
        // Only horizontal padding shrinks, and vertical padding is kept. Containers are walked
        // down to their buttons, with panel children copied first.
        if (el is Button b) { b.Padding = new Thickness(8, b.Padding.Top, 8, b.Padding.Bottom); }
        else if (el is ContentControl cc && cc.Content is UIElement direct) { Tight(direct); }
        else if (el is Panel p) { foreach (var child in p.Children.OfType<UIElement>().ToList()) { Tight(child); } }
        else if (el is Decorator d && d.Child is { } inner) { Tight(inner); }
        return el;
    }

    /// <summary>Margin-only spacing: hero/toolbar tiles keep 8px grid while repeaters stop eating measure width.</summary>
    private static UIElement Flat(UIElement el)
    {
        if (el is FrameworkElement f) { f.Margin = new Thickness(0); }
        return el;
    }

    private UIElement GuestChip(PosTicketWebTexts tw)
    {
        var chip = Ux.Button(PosTicketWeb.GuestChipLabel(_ui.Guests, tw), Ux.Id("pos-guest-count-chip"), () => OpenGuestCountSheet(tw), ButtonKind.Normal, true);
        // With no guest count set, the spoken name shows a dash.
        AutomationProperties.SetName(chip, $"{tw.GuestModalTitle}: {(_ui.Guests?.ToString(CultureInfo.InvariantCulture) ?? "—")}");
        chip.ToolTip = tw.GuestModalTitle;
        chip.MinWidth = ArrangeEdge;
        chip.MinHeight = ArrangeEdge;
        chip.FontWeight = FontWeights.SemiBold;
        chip.SetResourceReference(Control.BackgroundProperty, "Pos.AccentSoft");
        chip.SetResourceReference(Control.ForegroundProperty, "Pos.OnAccentSoft");
        return Ux.Group("pos-guest-count", chip, tw.GuestModalTitle);
    }

    /// <summary>Quick guest-count sheet from top chip.</summary>
    private void OpenGuestCountSheet(PosTicketWebTexts tw)
    {
        // A raised ticket sheet is closed before this one opens.
        CloseTicketSheet();
        FrameworkElement? sheet = null;
        var current = _ui.Guests;
        var input = Ux.Input(Ux.Id("pos-guest-count-input"), tw.GuestModalTitle, current?.ToString(CultureInfo.InvariantCulture) ?? "", true, false, 3);
        input.Width = BarExtrasMin;
        input.FontSize = 24;
        input.FontWeight = FontWeights.Bold;
        input.HorizontalContentAlignment = HorizontalAlignment.Center;
        Button Spin(string label, string id, Action d)
        {
            var b = Ux.Button(label, Ux.Id(id), d, ButtonKind.Normal, true);
            b.MinWidth = ArrangeEdge;
            b.MinHeight = ArrangeEdge;
            b.FontSize = 20;
            return b;
        }
        var minus = Spin("−", "pos-guest-count-minus", () => input.Text = Adjust(-1));
        var plus = Spin("+", "pos-guest-count-plus", () => input.Text = Adjust(+1));

        string Adjust(int delta)
        {
            // Unparseable text counts as 0. The result is clamped to 0–999, so "abc" with minus
            // gives "0" and 999 with plus stays 999.
            var n = int.TryParse(input.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var p) ? p : 0;
            n = Math.Max(0, Math.Min(999, n + delta));
            return n.ToString(CultureInfo.InvariantCulture);
        }

        var stepper = Ux.Row(minus, input, plus);
        stepper.HorizontalAlignment = HorizontalAlignment.Center;
        // ± beside the number, input between.
        input.Margin = new Thickness(12, 0, 12, 0);

        void Commit()
        {
            // The input text is handed over as typed.
            Ctl.SetGuests(_ui.Location, input.Text);
            // Commit captures the sheet variable, which is assigned only further down, at the
            // Frame call.
            if (sheet is not null)
            {
                _shell.Close(sheet);
            }
        }
        var presets = new WrapPanel { HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 16, 0, 0) };
        foreach (var count in PosTicketWeb.GuestPresets)
        {
            // A preset only fills the input; nothing is saved until confirm.
            var chip = Ux.Chip(count.ToString(CultureInfo.InvariantCulture), _ui.Guests == count, Ux.Id($"pos-guest-preset-{count}"), () => input.Text = count.ToString(CultureInfo.InvariantCulture));
            chip.MinWidth = ArrangeEdge;
            chip.MinHeight = ArrangeEdge;
            chip.Margin = new Thickness(0, 0, 8, 8);
            presets.Children.Add(chip);
        }
        var confirm = Ux.Button(tw.GuestModalConfirm, Ux.Id("pos-guest-count-confirm"), Commit, ButtonKind.Primary, true);
        confirm.HorizontalAlignment = HorizontalAlignment.Stretch;
        confirm.MinHeight = ArrangeEdge;

        var body = Ux.Column(0, stepper, Ux.Group("pos-guest-presets", presets, tw.GuestModalTitle));
        sheet = PosSheet.Frame(tw.GuestModalTitle, body, () => _shell.Close(sheet!), "pos-guest-count-sheet", confirm, null, null, true, true);
        _shell.Open(sheet, "pos-guest-count", SheetPlacement.Center, 380);
        // Selecting all lets the first keystroke replace the current count.
        input.Focus();
        input.SelectAll();
    }

    private IReadOnlyList<string> GuestLangOptionsNow => Ctl.GuestLangOptions(_ui.Location);

    private UIElement? GuestLangChip(PosTicketWebTexts tw)
    {
        var langs = GuestLangOptionsNow;
        // With no guest languages offered, the header shows no chip at all.
        if (langs.Count == 0)
        {
            return null;
        }
        var primary = Ctl.GuestLangPrimary(_ui.Location);
        var orderId = _ui.TargetOrder?.OrderId;
        var picked = Ctl.GuestLang.Picked(orderId, langs);
        var label = picked.Length == 0
            ? $"{tw.GuestLangLocationOnly} ({PosTicketWebTexts.LangName(primary)})"
            : PosTicketWebTexts.LangName(picked);
        var chip = Ux.Button($"🌐 {PosGuestLang.ShortLabel(primary, picked)} ▾", Ux.Id("pos-guest-lang"), () => OpenGuestLangSheet(tw), ButtonKind.Normal, true);
        AutomationProperties.SetName(chip, $"{tw.GuestLangTitle}: {label}");
        chip.ToolTip = $"{tw.GuestLangTitle}: {label}";
        chip.MinHeight = ArrangeEdge;
        chip.MinWidth = ArrangeEdge;
        return chip;
    }

    /// <summary>Desktop guest-language sheet; string lives per order, not globally.</summary>
    private void OpenGuestLangSheet(PosTicketWebTexts tw)
    {
        CloseTicketSheet();
        var langs = GuestLangOptionsNow;
        var primary = Ctl.GuestLangPrimary(_ui.Location);
        var orderId = _ui.TargetOrder?.OrderId;
        var picked = Ctl.GuestLang.Picked(orderId, langs);
        FrameworkElement? sheet = null;
        var list = new StackPanel();
        void Add(string value, string caption, string id)
        {
            var row = Ux.Chip(caption, picked == value, Ux.Id(id), () =>
            {
                // An empty value means the location language only. The choice is stored under this
                // order's id, which may be null.
                Ctl.GuestLang.Set(orderId, value);
                // Rebuilding re-creates the header chip with the new language label.
                Rebuild();
                RenderTicket();
                if (sheet is not null)
                {
                    _shell.Close(sheet);
                }
            });
            row.Width = double.NaN;
            row.Margin = new Thickness(0, 0, 0, 8);
            list.Children.Add(row);
        }
        Add("", $"{tw.GuestLangLocationOnly} ({PosTicketWebTexts.LangName(primary)})", "pos-guest-lang-none");
        foreach (var code in langs)
        {
            Add(code, PosTicketWebTexts.LangName(code), $"pos-guest-lang-{code}");
        }
        sheet = PosSheet.Frame(tw.GuestLangTitle, Ux.Group("pos-guest-lang-options", list, tw.GuestLangTitle), () => _shell.Close(sheet!), "pos-guest-lang-menu", null, null, null, true, true);
        _shell.Open(sheet, "pos-guest-lang", SheetPlacement.Center, 380);
    }

    /// <summary>Web header <c>onOpenOnline</c>: shop icon with assigned-off-duty badge + browse view.</summary>
    private UIElement OnlineOrdersHeadButton(PosTicketWebTexts tw)
    {
        var (blocked, heldByColleague) = Ctl.OnlineOrdersBadge(_ui.Location?.Id);
        var button = Ux.Button("🛍", Ux.Id("pos-online-orders-button"), () =>
        {
            CloseTicketSheet();
            _shell.OpenOnlineOrders(false);
        }, ButtonKind.Normal, true);
        AutomationProperties.SetName(button, tw.OnlineOrders);
        button.ToolTip = tw.OnlineOrders;
        button.MinWidth = ArrangeEdge;
        button.MinHeight = ArrangeEdge;
        var badged = new Grid { Margin = new Thickness(6, 0, 0, 0) };
        _ = badged.Children.Add(button);
        // The badge appears only for a positive count; heldByColleague changes only its colour.
        if (blocked > 0)
        {
            // The badge overlaps the button's corner and ignores hits, so taps reach the button
            // underneath.
            var badge = new Border
            {
                Child = new TextBlock
                {
                    Text = blocked.ToString(CultureInfo.InvariantCulture),
                    FontSize = 11,
                    FontWeight = FontWeights.Bold,
                    Foreground = Brushes.White,
                    HorizontalAlignment = HorizontalAlignment.Center,
                },
                Background = new SolidColorBrush(heldByColleague ? Color.FromRgb(79, 70, 229) : Color.FromRgb(107, 114, 128)),
                CornerRadius = new CornerRadius(ArrangeDragSlop),
                MinWidth = 20,
                Height = 20,
                Padding = new Thickness(4, 1, 4, 0),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(0, -6, -6, 0),
                IsHitTestVisible = false,
            };
            AutomationProperties.SetAutomationId(badge, "pos-online-orders-count");
            _ = badged.Children.Add(badge);
        }
        return badged;
    }

    /// <summary>Scan read-back: the pending quantity settles, the tone plays when allowed, and the feedback is handed on.</summary>
    private void OnScanResult(ScanFeedback fb)
    {
        // A scan settles any pending typed quantity so it is not applied to a later key.
        _qtyEntry.Reset();
        if (_shell.Session.Prefs.WorkChoice.SoundAllowed(fb.Tone == ScanTone.Error))
        {
            _scanTones.Play(fb.Tone);
        }
        OnScanFeedback(fb);
    }
    // ───────── keyboard commands ─────────

    private static void PlayScanWav(byte[] wav)
    {
        using var p = new System.Media.SoundPlayer(new MemoryStream(wav));
        p.Play();
    }

    /// <summary>The WPF key event as an abstract, physical-position stroke — <c>null</c> for keys the hook never names.</summary>
    internal static PosKeyStroke? Stroke(KeyEventArgs e)
    {
        // Alt chords arrive as Key.System with the real key in SystemKey. Without this, Alt plus
        // F-keys or arrows would never be named.
        var key = e.Key == Key.System ? e.SystemKey : e.Key;
        var mods = Keyboard.Modifiers;
        var ctrl = mods.HasFlag(ModifierKeys.Control);
        var alt = mods.HasFlag(ModifierKeys.Alt);
        var shift = mods.HasFlag(ModifierKeys.Shift);
        // F1 to F24 are consecutive in the Key enum, so Key.F5 yields "F5". Any key not listed
        // here returns null and is never matched as a hotkey.
        string? name = key switch
        {
            >= Key.F1 and <= Key.F24 => "F" + (key - Key.F1 + 1),
            Key.Enter => "Enter",
            Key.Delete => "Delete",
            Key.Up => "ArrowUp",
            Key.Down => "ArrowDown",
            Key.F => "F",
            _ => null
        };
        return name is null ? null : new PosKeyStroke(name, ctrl, shift, alt);
    }

    /// <summary>Keys that open a text-entry surface on the web — the printable char belongs to the cursor, never a hotkey.</summary>
    internal static bool Typing(Key key) => key is Key.Space or >= Key.D0 and <= Key.Z or >= Key.NumPad0 and <= Key.Divide
        or >= Key.OemSemicolon and <= Key.OemBackslash or Key.ImeProcessed or Key.DeadCharProcessed;
    /// <summary>Where the focus is — the three surfaces the shortcut set is scoped to (<see cref="PosKeyField"/>).</summary>
    private static PosKeyField FieldOf(IInputElement? focused) => focused switch
    {
        TextBox { AcceptsReturn: true } => PosKeyField.TextArea,
        TextBox or PasswordBox or ComboBox { IsEditable: true } => PosKeyField.Text,
        _ => PosKeyField.None,
    };

    private bool HotkeysOn => _shell.Session.Prefs.WorkChoice.KeyboardShortcuts.Value;

    private bool HandleHotkey(KeyEventArgs e)
    {
        // With shortcuts off, a pending quantity is dropped so it cannot apply once they come back
        // on.
        if (!HotkeysOn)
        {
            _qtyEntry.Reset();
            return false;
        }
        var field = FieldOf(Keyboard.FocusedElement);
        // Ticket row moves come first, held keys included.
        if (Stroke(e) is { Key: "ArrowUp" or "ArrowDown" } move && TicketKey(move, field))
        {
            return true;
        }
        // A held key repeats nothing else.
        if (e.IsRepeat)
        {
            return false;
        }
        // Only a bare F1 opens help. It is checked before the ticket and matrix keys, so nothing
        // can shadow it.
        if (Stroke(e) is { Key: "F1", NoMods: true })
        {
            _qtyEntry.Reset();
            OpenHotkeysSheet();
            return true;
        }
        if (Stroke(e) is { } key && TicketKey(key, field))
        {
            return true;
        }
        if (Stroke(e) is { } k && PosHotkeys.ResolveTaking(k, field) is { } action)
        {
            return Run(action);
        }
        // A bare Shift returns before the reset below, because Shift lies outside the Typing
        // ranges and would otherwise settle a pending quantity before the shifted character
        // arrives.
        if (e.Key is Key.LeftShift or Key.RightShift)
        {
            return false;
        }
        // A printable key leaves the pending quantity to TextInput; any other key settles it.
        if (!Typing(e.Key == Key.System ? e.SystemKey : e.Key))
        {
            _qtyEntry.Reset();
        }
        return false;
    }

    /// <summary>The ticket's own keys, against the ticket model: discount, and moving the selected row.</summary>
    private bool TicketKey(PosKeyStroke k, PosKeyField field)
    {
        // Discount is tested before the wide-layout and arrow-ownership gates, so it works in
        // every layout. Through the named RunGated it always returns true, even when closed.
        if (PosHotkeys.IsDiscount(k))
        {
            _qtyEntry.Reset();
            return RunGated("discount", PosHotkeys.TicketKeys["discount"][0] + " · " + HotkeysTexts.Discount);
        }
        if (PosHotkeys.ResolveLineMove(k, field) is not { } by || !_wide || ArrowsOwnedBy(Keyboard.FocusedElement as DependencyObject))
        {
            return false;
        }
        // Companion lines are skipped; the selection steps only across rows the staff can act on.
        var next = PosHotkeys.MoveLine(_ui.Lines.Where(l => !l.IsCompanion).Select(l => l.LineId).ToList(), SelectedLine()?.LineId, by);
        // With no next row, the key stays unhandled and reaches the focused control.
        if (next is null)
        {
            return false;
        }
        _qtyEntry.Reset();
        _selectedLineId = next;
        RenderTicket();
        BringLineIntoView(next);
        return true;
    }

    /// <summary>Whatever owns arrow keys as its own job — a combo box, a menu, a track bar: the focused control keeps its arrows.</summary>
    private bool ArrowsOwnedBy(DependencyObject? focused)
    {
        // Each step tries the visual parent and falls back to the logical parent for elements with
        // no visual parent. The walk stops at the shell, so controls outside this screen never
        // claim the arrows.
        for (var cur = focused; cur is not null && !ReferenceEquals(cur, _shell); cur = (cur is Visual ? System.Windows.Media.VisualTreeHelper.GetParent(cur) : null) ?? LogicalTreeHelper.GetParent(cur))
        {
            // Selector covers combo boxes, list boxes and tab controls, RangeBase covers sliders
            // and scroll bars, and MenuBase covers menus and context menus.
            if (cur is Selector or TreeView or RangeBase or MenuBase or MenuItem or ListBoxItem or TreeViewItem)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Deferred to Background priority so the scroll runs after RenderTicket has rebuilt and laid
    /// out the row.
    /// </summary>
    private void BringLineIntoView(string lineId) => Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Action(() =>
    {
        // If the row's remove button is not in the tree, nothing scrolls.
        if (FindById(_side.Content as DependencyObject, $"pos-line-remove-{lineId}") is not FrameworkElement target)
        {
            return;
        }
        var scrollTarget = (FrameworkElement)target;
        // The nearest Border above the remove button is taken as the row, so the whole row, not
        // only the button, is scrolled into view.
        for (var parent = LogicalTreeHelper.GetParent(target); parent is not null; parent = LogicalTreeHelper.GetParent(parent))
        {
            if (parent is Border ticketRow)
            {
                scrollTarget = ticketRow; break;
            }
        }
        scrollTarget.BringIntoView();
    }));

    private static DependencyObject? FindById(DependencyObject? root, string id)
    {
        if (root is null) { return null; }
        if (AutomationProperties.GetAutomationId(root) == id) { return root; }
        foreach (var child in LogicalTreeHelper.GetChildren(root).OfType<DependencyObject>())
        {
            if (FindById(child, id) is { } found) { return found; }
        }
        return null;
    }
    /// <summary>Printable text, read before any field has accepted it.</summary>
    private void OnTyped(object sender, TextCompositionEventArgs e)
    {
        // Handled only when a command consumed the text, so an unused character still reaches the
        // focused field.
        if (HandleTyped(e.Text))
        {
            e.Handled = true;
        }
    }

    /// <summary>One printable character against the typed commands — a digit stacks into the pending quantity; anything else
    /// settles it.</summary>
    private bool HandleTyped(string text)
    {
        // A deliberate stroke answered on keydown leaves its text pending on this same key (see KeyTaken): the shortcut already ran.
        if (_keyTaken)
        {
            // The flag is cleared on first read, so it swallows exactly one text event.
            _keyTaken = false;
            return false;
        }
        // An open sheet claims the keyboard.
        if (_shell.HasSheets)
        {
            return false;
        }
        if (!HotkeysOn)
        {
            _qtyEntry.Reset();
            return false;
        }
        var field = FieldOf(Keyboard.FocusedElement);
        // Inside a text field the character belongs to the field, never to a command.
        if (field is not PosKeyField.None)
        {
            return false;
        }
        if (PosHotkeys.TypedDigit(text) is { } digit)
        {
            // The timestamp lets the quantity entry tell a fresh digit from a continued run. The
            // digit is not marked handled.
            _qtyEntry.Digit(digit, Environment.TickCount64);
            return false;
        }
        if (PosHotkeys.ResolveTypedTaking(text, field) is not { } action)
        {
            // A character that is neither a digit nor a command settles the pending quantity.
            _qtyEntry.Reset();
            return false;
        }
        var consumed = Run(action);
        if (consumed)
        {
            ForgetTypedCode();
        }
        return consumed;
    }

    /// <summary>Run a matrix action against the open ticket — the same methods the buttons call, so a command's consequences
    /// are the button's by construction.</summary>
    private bool Run(PosHotkey action)
    {
        switch (action)
        {
            case PosHotkey.Search:
                OpenSearch();
                return true;
            case PosHotkey.ReceiptsHistory:
                return RunGated("receiptsHistory", action);
            case PosHotkey.Park:
                return RunGated("parkTicket", action);
            case PosHotkey.CashShift:
                _shell.OpenCashShift(false);
                return true;
            case PosHotkey.Submit:
                // The one key takes Pay or Submit, whichever TakingScreen.SendsWithoutPay selects
                // for this ticket and service mode.
                if (TakingScreen.SendsWithoutPay(_ui, ServiceMode))
                {
                    Pay();
                }
                else
                {
                    Submit();
                }
                return true;
            case PosHotkey.PayCash or PosHotkey.PayCard:
                PayKey(PosHotkeys.MethodOf(action));
                return true;
            case PosHotkey.Quantity:
                return TakeQuantity();
            case PosHotkey.QuantityUp:
                _qtyEntry.Reset();
                return StepSelected(+1);
            case PosHotkey.QuantityDown:
                _qtyEntry.Reset();
                return StepSelected(-1);
            // Every action not listed above lands here and removes the selected line.
            default:
                _qtyEntry.Reset();
                return RemoveSelected();
        }
    }
    /// <summary>Gate + report named by the key's hint and its label.</summary>
    private bool RunGated(string id, PosHotkey key) => RunGated(id, PosHotkeys.Hint(key) + " · " + HotkeyLabel(key));

    /// <summary>Gate + report for a command the ticket's state can vacate while its key stays on offer:
    /// a closed command is reported by a toast naming the closed door.</summary>
    private bool RunGated(string id, string name)
    {
        var state = PosScreenCommands.State(id, CommandContext());
        // An unknown id (null state) is treated as closed. The key still counts as handled, so it
        // never falls through to the focused control, and the toast names the command and says
        // whether the ticket is empty.
        if (state is null || !state.Enabled)
        {
            GarvoraToasts.Show(this, HotkeysTexts.ClosedFor(name, state is not null, _ui.Lines.Count == 0));
            return true;
        }
        RunCommand(id);
        return true;
    }

    /// <summary>Gate without report: <c>false</c> when the command is closed.</summary>
    private bool RunGated(string id)
    {
        var state = PosScreenCommands.State(id, CommandContext());
        if (state is null || !state.Enabled)
        {
            return false;
        }
        RunCommand(id);
        return true;
    }

    private PosHotkeysTexts HotkeysTexts => PosHotkeysTexts.For(Session.Locale);

    /// <summary>Checks out with the key's payment method, under the same gate as the Pay button.</summary>
    private void PayKey(string method)
    {
        var checkout = _shell.Checkout;
        // This mirrors the Pay button's gate: one check for tickets that send without pay, the
        // submit check otherwise. With no checkout, the key does nothing.
        if (checkout is null || (TakingScreen.SendsWithoutPay(_ui, ServiceMode) ? !TakingScreen.CanPay(_ui) : !CanSubmitNow))
        {
            return;
        }
        // A raised ticket sheet stands down first.
        if (_ticketSheet is { } ticket)
        {
            _shell.Close(ticket);
        }
        // The method is armed before CheckoutWith runs, so it is in place for whatever that call
        // opens.
        PaymentView.ArmQuickConfirm(method);
        checkout.CheckoutWith(method);
    }

    /// <summary>The stacked quantity applied to the selected ticket row; weighed rows are left alone. No selection arms the
    /// next pick at that quantity.</summary>
    private bool TakeQuantity()
    {
        // Nothing stacked returns false, and the key is left to other handlers.
        if (_qtyEntry.Take(Environment.TickCount64) is not { } stacked)
        {
            return false;
        }
        var lineId = _selectedLineId;
        if (lineId is not null && _ui.Lines.FirstOrDefault(l => l.LineId == lineId && !l.IsCompanion) is { } target)
        {
            // A weighed row consumes the key, and the stacked count is dropped rather than
            // applied.
            if (target.SoldByWeight)
            {
                return true;
            }
            // The stacked number is the row's new total, so only the difference is sent: a row at
            // 2 with 5 typed sends +3, and with 2 typed on a row of 5 it sends −3. Math.Round
            // rounds halves to even, so a row at 2.5 counts as 2.
            var amount = stacked - (int)Math.Round(target.Quantity);
            if (amount != 0)
            {
                Ctl.ChangeLineQty(target.LineId, amount);
            }
        }
        else
        {
            // With no selected row, the count waits for the next pick. QueueRender shows that it
            // is armed.
            _qtyArm.Arm(stacked, _ui.Lines);
            QueueRender();
        }
        return true;
    }

}
