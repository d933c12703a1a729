using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Taking;

namespace DravaTra.App.Screens;

/// Shared quantity‑entry keypad: two modes on one surface. With a focused
/// numeric field it drives that field — digits append, "," / "." insert the
/// locale's decimal separator, backspace erases, "C" clears, Enter raises a
/// real Enter key (may turn into accept / next line). With no numeric field
/// focused (the usual cashier case when scanning) it fills a buffer:
/// the quantity key arms the buffer as a count, Enter submits the buffer as a code.
/// Widgets only — all grammar in DravaTra.Taking.PosNumpad, keys
/// via PosNumpad.Rows / Label (tablet sheet and wide footer share them).
internal sealed class PosNumpadPad : UserControl
{
    private readonly Func<TextBox?> _target;
    private readonly Func<string, string?> _preview;
    private readonly Action<string> _submitCode;
    private readonly Action<int> _armQty;
    private readonly PosNumpadTexts _tx;
    private readonly string _sep;
    private readonly TextBlock _display = Ux.Text("—", "Pos.Text.LineTotal");
    private readonly TextBlock _hint = Ux.Text(" ", "Pos.Text.Caption", bold: false, wrap: true);
    private readonly TextBlock _armedBadge = Ux.Text(" ", "Pos.Text.Caption");
    private readonly Func<int?> _armed;
    private readonly bool _popup;
    private string _buffer = "";

    public PosNumpadPad(
        PosNumpadTexts tx, string sep,
        Func<TextBox?> target, Func<string, string?> preview,
        Action<string> submitCode, Action<int> armQty, Func<int?> armed,
        Action? close, bool popup, string? blockId)
    {
        _armed = armed;
        _popup = popup;
        _tx = tx;
        _sep = sep;
        _target = target;
        _preview = preview;
        _submitCode = submitCode;
        _armQty = armQty;
        // Keys and the pad never take keyboard focus, so a click leaves focus on the field being
        // edited instead of moving it to the button.
        Focusable = false;
        var col = new StackPanel();
        _display.TextAlignment = System.Windows.TextAlignment.Right;
        _hint.TextTrimming = System.Windows.TextTrimming.CharacterEllipsis;
        var head = new DockPanel { Margin = new Thickness(4, 0, 4, 4) };
        if (close is not null)
        {
            var hide = Ux.Button("✕", Ux.Id("pos-touch-numpad-close"), close,
                                 ButtonKind.Primary);
            hide.Focusable = false;
            AutomationProperties.SetName(hide, tx.Hide);
            hide.ToolTip = tx.Hide;
            DockPanel.SetDock(hide, Dock.Right);
            head.Children.Add(hide);
        }
        // The preview lives inside the value group: its AutomationPeer lists
        // only the value field's children (scope rule), so the two TextBlocks
        // stay individually scriptable.
        var value = new StackPanel();
        value.Children.Add(Ux.Group(popup ? "pos-touch-numpad-value" : "pos-numpad-value",
                                    _display, tx.Title));
        var meta = new DockPanel();
        var armedGrp = Ux.Group(popup ? "pos-touch-numpad-armed" : "pos-numpad-armed",
                                _armedBadge);
        DockPanel.SetDock(armedGrp, Dock.Right);
        meta.Children.Add(armedGrp);
        meta.Children.Add(Ux.Group(popup ? "pos-touch-numpad-preview" : "pos-numpad-preview",
                                   _hint));
        value.Children.Add(meta);
        head.Children.Add(value);
        col.Children.Add(head);
        var grid = new System.Windows.Controls.Primitives.UniformGrid { Columns = 4 };
        foreach (var row in PosNumpad.Rows)
            foreach (var k in row)
                grid.Children.Add(KeyButton(k));
        col.Children.Add(grid);
        Content = blockId is null ? col : Ux.Group(blockId, col, name: tx.Title);
        Refresh();
    }

    private Button KeyButton(PosNumpadKey k)
    {
        var label = PosNumpad.Label(k, _sep);
        var b = new Button { Content = label, Focusable = false, IsTabStop = false,
                             Margin = new Thickness(3) };
        b.SetResourceReference(StyleProperty, "Pos.Button.Key");
        b.SetResourceReference(MinHeightProperty, "Pos.Size.Chip");
        var code = PosNumpad.Code(k);
        AutomationProperties.SetAutomationId(
            b, _popup ? Ux.Id($"pos-touch-numpad-key-{code}") : Ux.Id($"pos-numpad-key-{code}"));
        AutomationProperties.SetName(b, label);
        b.Click += (_, _) => Press(k);
        return b;
    }

    internal void Press(PosNumpadKey k)
    {
        // The target is read on every press, so each key picks field or buffer mode from whatever
        // is focused at that moment.
        var f = _target();
        if (f is not null)
            PressField(f, k);
        else
            PressBuffer(k);
        Refresh();
    }

    private void PressField(TextBox field, PosNumpadKey k)
    {
        // A count cannot be armed while a field is focused, so the quantity key does nothing here.
        if (k == PosNumpadKey.Qty)
            return;
        if (k == PosNumpadKey.Enter)
        {
            RaiseEnter(field); // usually handled → submit / line workflow
            return;
        }
        var text = field.Text ?? "";
        // A fully selected field is passed as "replace all": with "12" selected, a digit starts a
        // fresh value instead of appending.
        var all = text.Length > 0 && field.SelectionLength == text.Length;
        // MaxLength 24 could hold a 24-digit value that then fails submit as
        // Error.Max (corrupt quantity) — cap edits at the parser's own max.
        var next = PosNumpad.Edit(text, k, PosNumericField.Decimal(field), _sep, all,
                                  field.MaxLength > 0 ? Math.Min(field.MaxLength, 14) : 14);
        // An unchanged result skips the assignment, so no TextChanged fires and the caret stays
        // where it was.
        if (next == text)
            return;
        field.Text = next;
        // The caret moves to the end so the next key press appends rather than inserting
        // mid-value.
        field.CaretIndex = next.Length;
    }

    private static void RaiseEnter(TextBox field)
    {
        var src = PresentationSource.FromVisual(field);
        // KeyEventArgs needs a PresentationSource; a field outside a shown visual tree has none,
        // so Enter does nothing.
        if (src is null)
            return;
        var pre = new KeyEventArgs(Keyboard.PrimaryDevice, src, 0, Key.Enter)
        { RoutedEvent = Keyboard.PreviewKeyDownEvent };
        field.RaiseEvent(pre);
        // KeyDown is raised only when no PreviewKeyDown handler consumed the key, so one Enter
        // never acts twice.
        if (pre.Handled)
            return;
        field.RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice, src, 0, Key.Enter)
        { RoutedEvent = Keyboard.KeyDownEvent });
    }

    private void PressBuffer(PosNumpadKey k)
    {
        if (k == PosNumpadKey.Qty)
        {
            // Only a buffer that parses as a count arms it; otherwise the digits stay in the
            // buffer.
            if (PosNumpad.BufferQty(_buffer) is { } q)
            {
                _armQty(q);
                _buffer = "";
            }
            return;
        }
        if (k == PosNumpadKey.Enter)
        {
            if (PosNumpad.BufferCode(_buffer) is { } code)
            {
                // The buffer is emptied before the callback, so anything the callback reads
                // through Buffer already sees it empty.
                _buffer = "";
                _submitCode(code);
            }
            return;
        }
        // Buffer edits are never decimal and never replace a selection, and they are capped at 13
        // characters.
        _buffer = PosNumpad.Edit(_buffer, k, false, _sep, false, 13);
    }

    internal void Refresh()
    {
        var f = _target();
        if (f is not null)
        {
            var label = AutomationProperties.GetName(f);
            _display.Text = string.IsNullOrEmpty(f.Text) ? "—" : f.Text;
            _hint.Text = _tx.FieldName(string.IsNullOrWhiteSpace(label) ? "…" : label);
            // The armed count applies to scanning only, so field mode hides it.
            _armedBadge.Text = "";
            return;
        }
        _armedBadge.Text = _armed() is { } q ? $"×{q}" : "";
        _display.Text = _buffer.Length == 0 ? "—" : _buffer;
        // A null preview falls back to the generic code hint.
        _hint.Text = _buffer.Length > 0 ? _preview(_buffer) ?? _tx.CodeHint : _tx.CodeHint;
    }

    internal string Buffer => _buffer;
}
