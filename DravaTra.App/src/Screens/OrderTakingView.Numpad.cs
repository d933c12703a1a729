using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Garvora.Orders.Taking;
using DravaTra.App.Ui;
using DravaTra.App.Session;
using DravaTra.Catalog;
using DravaTra.Host;
using DravaTra.Taking;
using Garvora.UI.Controls;
using Garvora.UI.Theme;
using DravaTra.Service.QuickMenu;
using DravaTra.Controller;

namespace DravaTra.App.Screens;

/// <summary>Touch numpad as a block under `menuBlocks` or beside the ticket,
/// plus a popup on numeric fields; the rendering is PosNumpadPad's.</summary>
public sealed partial class OrderTakingView
{
    private PosNumpadTexts NumpadTx => PosNumpadTexts.For(Session.Locale);

    /// <summary>The numpad answers `touchNumpad` in the command palette (any spot) and toggles its popup.</summary>
    private PosCommandHandler NumpadCommands() => new(
        c => c.With("numpad.screen", true),
        id => id == "touchNumpad" ? $"🔟 {NumpadTx.Title}" : null,
        id =>
        {
            if (id != "touchNumpad") return false;
            ToggleNumpadPopup();
            return true;
        });

    /// <summary>The field the numpad writes to: the focused numeric one, or the last one being edited.</summary>
    private TextBox? NumpadTarget()
    {
        if (Keyboard.FocusedElement is TextBox own && PosNumericField.Is(own)) return own;
        if (_numField is { } field && PosNumericField.Is(field) &&
            (_numFieldLeft is not { } left || (DateTime.UtcNow - left).TotalSeconds <= 2)) return field;
        return null;
    }

    /// <summary>A numpad view. <paramref name="blockId"/> only where it's placeable — on the ticket aside stays device-wide chrome.</summary>
    private PosNumpadPad NewNumpad(Action? close, bool popup, string? blockId) => new(
        NumpadTx,
        PosNumpad.DecimalSeparator(Session.Locale),
        NumpadTarget,
        NumpadPreview,
        code => _ = SubmitCodeAsync(code),
        n =>
        {
            _qtyArm.Arm(n, _ui.Lines);
            QueueRender();
        },
        () => _qtyArm.Pending,
        close,
        popup,
        blockId);

    private string? NumpadPreview(string code) =>
        DravaTra.Catalog.PosItemCode.Find(_ui.Categories, code)?.Name;

    /// <summary>The panel's pad under `menuBlocks`, the ticket's elsewhere — only where
    /// the layout placed the numpad.</summary>
    private UIElement? NumpadBlock(string zone)
    {
        if (!Scr.Shows("numpad") || Scr.Resolved?.Placement.GetValueOrDefault("numpad") != zone)
            return null;
        // Each zone keeps its own pad instance, built on first use; both carry the same automation
        // id.
        var pad = zone == "menuBlocks" ? _numpadMenu ??= NewNumpad(null, false, "pos-numpad-block") : _numpadTicket ??= NewNumpad(null, false, "pos-numpad-block");
        DetachFromParent(pad);
        pad.Margin = zone == "menuBlocks" ? new Thickness(8, 4, 8, 4) : new Thickness(0, 0, 0, 4);
        pad.Refresh();
        return pad;
    }

    /// <summary>Shows/hides the floating pad — a central one for the hotkey, one
    /// anchored to the field for an auto-popup.</summary>
    private void ToggleNumpadPopup()
    {
        // A toggle close counts as a dismissal; see CloseNumpadPopup.
        if (_numpadPopup is { IsOpen: true }) CloseNumpadPopup(dismiss: true);
        else OpenNumpadPopup(NumpadTarget());
    }

    private void OpenNumpadPopup(TextBox? field)
    {
        if (_numpadPopupPad is null)
            _numpadPopupPad = NewNumpad(() => CloseNumpadPopup(true), true, null);

        if (_numpadPopup is null)
        {
            Border inset = new()
            {
                Child = _numpadPopupPad,
                Padding = new Thickness(8),
                BorderThickness = new Thickness(1),
                Width = 320
            };
            inset.SetResourceReference(Border.BackgroundProperty, "Pos.BgSurfaceAlt");
            inset.SetResourceReference(Border.BorderBrushProperty, "Pos.Border");
            inset.SetResourceReference(Border.CornerRadiusProperty, "Pos.RadiusLg");
            _numpadPopup = new Popup { Child = inset, StaysOpen = true, AllowsTransparency = true, Focusable = false };
            AutomationProperties.SetAutomationId(inset, Ux.Id("pos-touch-numpad"));
            DockPanel.SetDock(_numpadPopup, Dock.Top);
            // Added once to the menu pane, docked top, so the popup sits in the view's tree where
            // its resource references resolve.
            _menuPane.Children.Insert(0, _numpadPopup);
        }

        // With no field the pad centres over the whole view; with a field it opens below it.
        _numpadPopup.PlacementTarget = field ?? (UIElement)this;
        _numpadPopup.Placement = field == null ? PlacementMode.Center : PlacementMode.Bottom;
        _numpadPopupPad.Refresh();
        _numpadPopup.IsOpen = true;
        _numpadDismissedFor = null;
    }

    private void CloseNumpadPopup(bool dismiss)
    {
        if (_numpadPopup is not { IsOpen: true } popup) return;
        popup.IsOpen = false;
        // Remembers the field the pad was closed on, so auto-show skips that field until focus
        // goes elsewhere.
        if (dismiss) _numpadDismissedFor = NumpadTarget();
    }

    /// <summary>Numpad to the focused numeric field.</summary>
    private void OnNumpadFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        if (e.NewFocus is TextBox box && PosNumericField.Is(box))
        {
            _numField = box;
            _numFieldLeft = null;
            // Skips auto-show for the field just dismissed; an already open popup is moved to the
            // new field instead.
            if (!ReferenceEquals(box, _numpadDismissedFor) && PosNumpad.AutoShow(
                    _ui.View.TouchNumpadAuto,
                    _shell.Window.AppTheme.Touch, true))
                OpenNumpadPopup(box);
            else if (_numpadPopup is { IsOpen: true } open) open.PlacementTarget = box;
        }
        else if (_numField is not null && _numFieldLeft is null)
        {
            // Only the first leave is stamped, because later focus changes skip this branch; the
            // 2-second window is never extended.
            _numFieldLeft = DateTime.UtcNow;
            // Moving away clears the dismissal, so returning to the field may pop the pad again.
            if (!ReferenceEquals(e.NewFocus, _numField)) _numpadDismissedFor = null;
        }

        // Every pad refreshes because the target field may have changed.
        _numpadMenu?.Refresh();
        _numpadTicket?.Refresh();
        _numpadPopupPad?.Refresh();
    }

    /// <summary>Numpad follows the shell's focus changes and typed input.</summary>
    private void AttachNumpad()
    {
        _shell.PreviewGotKeyboardFocus += OnNumpadFocus;
        _shell.PreviewTextInput += OnNumpadTyped;
    }

    /// <summary>Releases numpad from the shell's focus and input events.</summary>
    private void DetachNumpad()
    {
        _shell.PreviewGotKeyboardFocus -= OnNumpadFocus;
        _shell.PreviewTextInput -= OnNumpadTyped;
        // Detaching closes without recording a dismissal.
        CloseNumpadPopup(false);
    }

    /// <summary>Refreshes the pads once the typed text has landed.</summary>
    private void OnNumpadTyped(object sender, TextCompositionEventArgs e)
    {
        // PreviewTextInput fires before the text box inserts the text; Input priority runs after,
        // so Refresh sees the new value.
        _ = Dispatcher.BeginInvoke(DispatcherPriority.Input, () =>
        {
            _numpadMenu?.Refresh();
            _numpadTicket?.Refresh();
            _numpadPopupPad?.Refresh();
        });
    }
}
