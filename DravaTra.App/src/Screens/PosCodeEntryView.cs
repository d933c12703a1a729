/*
 * Keeps a typed product code in one string, capped at 13 digits, and mirrors it into a headline
 * value, a name preview looked up in a code map built from the categories, and the enabled state
 * of the backspace and submit keys. On-screen keys, typed text and the Backspace and Return keys
 * all feed Append, Backspace or Submit, and every change to the text is followed by Refresh. A HID
 * scan skips the digit and length rules and passes the scanned code straight to the submit
 * callback, so a scan submits without the ✓ key.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Garvora.Orders.Hall;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Scan;
using Garvora.Scan;
using Garvora.Scan.Hid;

namespace DravaTra.App.Screens;

/// <summary>
/// Modal keypad sheet for typing a product code by hand. Buttons append
/// digits, a hardware scanner feeds the same state, ⏎ submits. The sheet
/// frame provides Esc / click-outside dismiss.
/// </summary>
public sealed class PosCodeEntryView : UserControl, IPosSheet, IHidDirectInput
{
    /// <summary>
    /// Upper bound for the code. Append ignores digits past it, and a longer scanned code is shown
    /// as empty rather than cut down.
    /// </summary>
    private const int PosCodeMaxLength = 13;

    /// <summary>
    /// Used only for the preview line. A name appears only when the typed digits exactly match a
    /// known code, not for a prefix.
    /// </summary>
    private readonly Dictionary<string, CdnMenuItem> _codes;
    private readonly Action<string> _submit;
    private readonly TextBlock _value = Ux.Text("—", "Garvora.Text.Headline");
    private readonly TextBlock _preview = Ux.Text(" ", "Garvora.Text.Caption");
    /// <summary>
    /// Keys that only make sense with a non-empty code (backspace and submit). Refresh enables or
    /// disables them together.
    /// </summary>
    private readonly List<Button> _needValue = new();
    private string _text = "";

    public PosCodeEntryView(
        IEnumerable<CdnCategory> categories, Action close, Action<string> submit)
    {
        _codes = PosItemCode.CodeMap(categories);
        _submit = submit;
        Focusable = true;
        StackPanel body = new();
        TextBlock hint = Ux.Caption(PosAppStrings.ServiceCodeEntryHint);
        hint.TextAlignment = TextAlignment.Center;
        hint.Margin = new Thickness(0, 0, 0, 12);
        body.Children.Add(hint);
        UserControl valueRow = Ux.Group(
            "pos-code-entry-value", _value, PosAppStrings.ServiceCodeEntryTitle);
        valueRow.HorizontalAlignment = HorizontalAlignment.Center;
        body.Children.Add(valueRow);
        UserControl previewRow = Ux.Group("pos-code-entry-preview", _preview);
        previewRow.HorizontalAlignment = HorizontalAlignment.Center;
        previewRow.Margin = new Thickness(0, 0, 0, 8);
        body.Children.Add(previewRow);

        UniformGrid pad = new() { Columns = 3 };
        foreach (char d in "123456789")
        {
            // d is the foreach variable, so each lambda captures its own digit. With three columns
            // the pad reads 1–9, then ⌫, 0, ✓.
            pad.Children.Add(Key(d.ToString(), () => Append(d)));
        }
        Button backspace = Key("⌫", Backspace, ButtonKind.Normal, "pos-code-entry-back");
        _needValue.Add(backspace);
        pad.Children.Add(backspace);
        pad.Children.Add(Key("0", () => Append('0')));
        Button submitButton = Key(
            "✓", Submit, ButtonKind.Primary, "pos-code-entry-submit");
        _needValue.Add(submitButton);
        pad.Children.Add(submitButton);
        body.Children.Add(pad);

        Content = PosSheet.Frame(
            PosAppStrings.ServiceCodeEntryTitle, body, close, "pos-code-entry");

        // Text typed while the sheet has focus goes through Append, so letters are dropped and the
        // cap still holds. Marking it handled keeps the text from reaching other elements.
        PreviewTextInput += (_, e) =>
        {
            foreach (char c in e.Text)
            {
                Append(c);
            }
            e.Handled = true;
        };
        // Return submits only with no modifier keys and a non-empty code. Otherwise the key is
        // left unhandled for the host.
        PreviewKeyDown += (_, e) =>
        {
            if (e.Key == System.Windows.Input.Key.Back)
            {
                Backspace();
                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.Return && Keyboard.Modifiers == ModifierKeys.None
                && _text.Length > 0)
            {
                Submit();
                e.Handled = true;
            }
        };
        // Focus on load so keystrokes and text input reach the Preview handlers above.
        Loaded += (_, _) => Focus();
        // The text starts empty, so this first pass shows "—", a blank preview, and disabled
        // backspace and submit.
        Refresh();
    }

    /// <summary>
    /// Host Enter path. Submit ignores an empty code, yet the key is still reported as consumed.
    /// </summary>
    public bool OnEnter()
    {
        Submit();
        return true;
    }

    /// <summary>
    /// An empty scan is consumed with no change. Otherwise the code is submitted whatever its
    /// length: a 14-digit scan shows "—" and a blank preview, but _submit still gets all 14 digits.
    /// </summary>
    public bool OnHidScan(ScanEvent scan)
    {
        string code = PosScanInput.CodeOf(scan);
        if (code.Length == 0)
        {
            return true;
        }
        _text = code.Length <= PosCodeMaxLength ? code : "";
        Refresh();
        _submit(code);
        return true;
    }

    private void Append(char c)
    {
        // Only ASCII digits are accepted, and once 13 digits are typed a 14th is ignored.
        if (c is < '0' or > '9' || _text.Length >= PosCodeMaxLength)
        {
            return;
        }
        _text += c;
        Refresh();
    }

    private void Backspace()
    {
        if (_text.Length == 0)
        {
            return;
        }
        _text = _text[..^1];
        Refresh();
    }

    private void Submit()
    {
        if (_text.Length > 0)
        {
            _submit(_text);
        }
    }

    private void Refresh()
    {
        _value.Text = _text.Length == 0 ? "—" : _text;
        // Falls back to a single space when the text matches no code.
        _preview.Text = _codes.GetValueOrDefault(_text)?.Name ?? " ";
        foreach (Button b in _needValue)
        {
            b.IsEnabled = _text.Length > 0;
        }
    }

    /// <summary>
    /// The test id defaults to one built from the label, e.g. "pos-code-key-7". Normal keys,
    /// including backspace, take the ScreenTone key style; the primary submit key instead gets its
    /// minimum height from a resource and is not focusable, so clicking it leaves keyboard focus on
    /// the sheet.
    /// </summary>
    private static Button Key(
        string label, Action onClick, ButtonKind kind = ButtonKind.Normal,
        string? testId = null)
    {
        Button b = Ux.Button(label, Ux.Id(testId ?? $"pos-code-key-{label}"), onClick, kind);
        if (kind == ButtonKind.Normal)
        {
            return ScreenTone.Key(b);
        }
        b.SetResourceReference(MinHeightProperty, "Pos.Size.Key");
        b.Margin = new Thickness(4);
        b.Focusable = false;
        return b;
    }
}
