using System.Windows.Controls;
using System.Windows.Input;

namespace Garvora.Scan.Wpf;

/// <summary>A text box made for scanned and typed codes: focusing it selects its text, so the next scan or entry replaces the old value.</summary>
public class InputTextBox : TextBox
{
    protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
    {
        base.OnGotKeyboardFocus(e);
        SelectAll();
    }

    protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        // The first click only focuses (and so selects); it does not drop the selection at the caret.
        if (!IsKeyboardFocusWithin)
        {
            e.Handled = true;
            Focus();
        }
        base.OnPreviewMouseLeftButtonDown(e);
    }
}
