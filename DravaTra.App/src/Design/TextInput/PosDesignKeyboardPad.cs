/*
 * An on-screen key pad that lays out the current layer of a PosKbState as buttons on a 24-column
 * grid. Each press goes to PosDesignKeyboard.Press together with the target TextBox's text, caret,
 * selection and max length, and the result is written back into the field. A change of state
 * rebuilds the buttons, Commit sends Enter to the field and hides the pad, and Dismiss only hides
 * it. Repeating keys run a dispatcher timer while held, and a flag stops the release Click from
 * adding one more press.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using DravaTra.App.Ui;
using DravaTra.Design.Keyboard;

namespace DravaTra.App.Design.TextInput;

/// <summary>Embedded touch keyboard. One key model (`PosDesignKeyboard`)
/// rendered over the layout, with a Shift layer and touch auto-repeat on
/// repeating keys. Automation surface for the remote driver.</summary>
internal sealed class PosDesignKeyboardPad : UserControl
{
    private readonly PosDesignKeyboardTexts _tx;
    private readonly string _locale;
    /// <summary>
    /// Called again on every press, so the target can change between presses; null means the press
    /// still updates the state but writes no text.
    /// </summary>
    private readonly Func<TextBox?> _target;
    private readonly Action _hide;
    private readonly Grid _grid = new();
    private double _keyHeight = 56;
    private PosKbState _state;
    private System.Windows.Threading.DispatcherTimer? _repeat;
    /// <summary>
    /// Set by the first timer tick and cleared by the next Click of a repeating key or by the next
    /// StartRepeat.
    /// </summary>
    private bool _repeated;

    public PosDesignKeyboardPad(PosDesignKeyboardTexts tx, string locale, PosKbState state,
        Func<TextBox?> target, Action hide)
    {
        _tx = tx;
        _locale = locale;
        _state = state;
        _target = target;
        _hide = hide;
        // Keeps clicks on the pad from taking keyboard focus away from the field being edited.
        Focusable = false;
        IsTabStop = false;

        // Title row with the hide button docked to the right.
        var header = new DockPanel { Margin = new Thickness(8, 4, 4, 2) };
        var hide2 = Ux.IconButton("\uE711", tx.Hide, "pos-dm-kb-hide", () => _hide());
        hide2.Focusable = false;
        hide2.IsTabStop = false;
        DockPanel.SetDock(hide2, Dock.Right);
        header.Children.Add(hide2);
        var title = Ux.Caption(tx.Title);
        title.VerticalAlignment = VerticalAlignment.Center;
        header.Children.Add(title);

        // Keys are placed at column offsets taken from PosDesignKeyboardLayouts.Columns and span
        // as many of these equal columns as their Width.
        for (var c = 0; c < 24; c++)
            _grid.ColumnDefinitions.Add(new ColumnDefinition());
        _grid.Margin = new Thickness(4, 0, 4, 6);
        var inner = new DockPanel { LastChildFill = true };
        DockPanel.SetDock(header, Dock.Top);
        inner.Children.Add(header);
        inner.Children.Add(_grid);

        var shell = new Border { Child = inner, BorderThickness = new Thickness(0, 1, 0, 0) };
        shell.SetResourceReference(Border.BackgroundProperty, "Pos.BgPanel");
        shell.SetResourceReference(Border.BorderBrushProperty, "Pos.Border");
        Content = shell;
        AutomationProperties.SetAutomationId(this, "pos-dm-kb");
        AutomationProperties.SetName(this, tx.Title);
        // Stops a held key from going on pressing once the pad has left the visual tree.
        Unloaded += (_, _) => StopRepeat();
        Build();
    }

    public PosKbState State => _state;

    /// <summary>Scale the key height to the window so no keyboard overflows
    /// a small (or landscape) screen; rebuilds only on a real change.</summary>
    public void FitTo(double windowHeight)
    {
        var height = PosDesignTextInputPolicy.KeyHeight(windowHeight);
        // Sub-half-pixel differences are ignored. For example, 56 against 56.3 keeps the current
        // buttons, while 56 against 48 rebuilds them.
        if (Math.Abs(height - _keyHeight) < 0.5) return;
        _keyHeight = height;
        Build();
    }

    /// <summary>Dismissal resets the layer.</summary>
    public void Reset(PosKbState state)
    {
        _state = state;
        Build();
    }

    private void Build()
    {
        // Building replaces every button, so the mouse-up from a held button would never arrive.
        // Stopping the timer first keeps it from repeating forever.
        StopRepeat();
        _grid.Children.Clear();
        _grid.RowDefinitions.Clear();
        var layout = _state.Current;
        for (var r = 0; r < layout.Rows.Count; r++)
        {
            _grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(_keyHeight) });
            var row = layout.Rows[r];
            var columns = PosDesignKeyboardLayouts.Columns(row);
            for (var k = 0; k < row.Count; k++)
            {
                var button = KeyButton(row[k]);
                Grid.SetRow(button, r);
                Grid.SetColumn(button, columns[k]);
                Grid.SetColumnSpan(button, row[k].Width);
                _grid.Children.Add(button);
            }
        }
        // Reports the layout id, with "+shift" appended while Shift is on, so the remote driver
        // can read which layer is shown.
        AutomationProperties.SetItemStatus(this, layout.Id + (_state.Shift ? "+shift" : ""));
    }

    private Button KeyButton(PosKbKey key)
    {
        var label = PosDesignKeyboard.Label(key, _state, _tx);
        var button = new Button { Content = label, Focusable = false, IsTabStop = false,
            Margin = new Thickness(2) };
        button.SetResourceReference(FrameworkElement.StyleProperty, "Pos.Button.Key");
        AutomationProperties.SetAutomationId(button, PosDesignKeyboard.KeyId(key));
        AutomationProperties.SetName(button, PosDesignKeyboard.Name(key, _state, _tx));
        if (key.Kind == PosKbKeyKind.Shift && _state.Shift)
            button.FontWeight = FontWeights.Bold;
        button.Click += (_, _) =>
        {
            // A completed auto-repeat must not fire a second time on release.
            if (PosDesignKeyboard.Repeats(key) && _repeated)
            {
                _repeated = false;
                return;
            }
            Press(key);
        };
        if (PosDesignKeyboard.Repeats(key))
        {
            button.PreviewMouseLeftButtonDown += (_, _) => StartRepeat(key);
            button.PreviewMouseLeftButtonUp += (_, _) => StopRepeat();
            button.MouseLeave += (_, _) => StopRepeat();
            button.LostMouseCapture += (_, _) => StopRepeat();
        }
        return button;
    }

    private void StartRepeat(PosKbKey key)
    {
        StopRepeat();
        _repeated = false;
        // Waits 450 ms before the first repeat, and each tick then sets 70 ms. Holding for one
        // second gives presses at 450, 520, 590, 660, 730, 800, 870 and 940 ms, which is eight.
        var timer = new System.Windows.Threading.DispatcherTimer(DispatcherPriority.Input, Dispatcher)
        {
            Interval = TimeSpan.FromMilliseconds(450),
        };
        timer.Tick += (_, _) =>
        {
            // Ignores a tick from a timer that has since been replaced by a newer one.
            if (_repeat != timer) return;
            _repeated = true;
            timer.Interval = TimeSpan.FromMilliseconds(70);
            Press(key);
        };
        _repeat = timer;
        timer.Start();
    }

    private void StopRepeat()
    {
        _repeat?.Stop();
        _repeat = null;
    }

    // The single write path, shared with the automation driver.
    internal void Press(PosKbKey key)
    {
        // With no field, the core sees empty text, caret 0, selection start -1, length 0 and max
        // length 0.
        var field = _target();
        var text = field?.Text ?? "";
        var result = PosDesignKeyboard.Press(
            text, field?.CaretIndex ?? text.Length,
            field?.SelectionStart ?? -1, field?.SelectionLength ?? 0,
            key, _state, field?.MaxLength ?? 0, _locale);
        if (field is not null && result.Changed)
        {
            field.Text = result.Text;
            field.CaretIndex = result.Caret;
            // Clears any old selection so only the caret from the result remains.
            field.SelectionLength = 0;
        }
        var stateChanged = result.State != _state;
        _state = result.State;
        // Rebuilds only when the state differs, for example after toggling Shift, so labels and
        // the Shift highlight follow the new state.
        if (stateChanged) Build();

        switch (result.Action)
        {
            case PosKbAction.Commit:
                // Enter is raised while the field is still shown, before _hide runs.
                if (field is not null) RaiseEnter(field);
                _hide();
                break;
            case PosKbAction.Dismiss:
                _hide();
                break;
        }
    }

    /// <summary>Enter triggers the field's own Enter/lookup behaviour.</summary>
    private static void RaiseEnter(TextBox field)
    {
        var source = PresentationSource.FromVisual(field);
        // A field outside any presentation source gets no key events.
        if (source is null) return;
        var preview = new KeyEventArgs(Keyboard.PrimaryDevice, source, 0, System.Windows.Input.Key.Enter)
        {
            RoutedEvent = Keyboard.PreviewKeyDownEvent,
        };
        field.RaiseEvent(preview);
        // Works like real key routing: if a preview handler takes Enter, the bubbling KeyDown is
        // not raised.
        if (preview.Handled) return;
        field.RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice, source, 0, System.Windows.Input.Key.Enter)
        {
            RoutedEvent = Keyboard.KeyDownEvent,
        });
    }
}
