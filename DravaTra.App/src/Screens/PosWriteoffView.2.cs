/*
 * Shows the write-off modal for the items held in a PosWriteoffModel's state and gathers a reason,
 * a note and a print choice. Attach subscribes to the model state. When Open turns on it builds
 * one view from that state and opens it in the shell, and each later state calls Refresh. When
 * Open turns off it closes that view. The item rows and the approval banner come from the opening
 * state only, and Refresh updates the busy, error and footer parts in place.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Threading;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Taking;

namespace DravaTra.App.Screens;

/// The write-off modal. One creatable sheet per <see cref="PosWriteoffModel"/>: it
/// attaches once, opens an instance when <c>State.Open</c> turns on, and refreshes the busy /
/// error / approval state from <see cref="PosWriteoffModel.State"/> in place. Awaiting the
/// confirmation here would freeze the UI mid-write; the model finishes the write on its own and
/// this view only reflects it.
public sealed class PosWriteoffView : UserControl, IPosSheet
{
    private readonly PosWriteoffModel _model;
    /// <summary>
    /// Holds the reason chips, which RenderReasons clears and rebuilds.
    /// </summary>
    private readonly WrapPanel _reasons = new();
    private readonly TextBox _note;
    private readonly CheckBox _print;
    private readonly StackPanel _status = new();
    /// <summary>
    /// Filled by Refresh and handed to the frame as its footer area.
    /// </summary>
    private readonly ContentControl _footer = new() { IsTabStop = false, Focusable = false };
    /// <summary>
    /// The initial selection; the chip whose id equals this value renders as selected.
    /// </summary>
    private string _reason = "waste";
    /// <summary>
    /// The last busy flag seen by Refresh, used to disable the chips and to skip rebuilding them
    /// when it has not changed.
    /// </summary>
    private bool _busy;

    /// <summary>
    /// Private, so instances come only from Attach; st is the state that opened the modal.
    /// </summary>
    private PosWriteoffView(PosWriteoffModel model, WriteoffUiState st)
    {
        _model = model;
        var body = new StackPanel();
        var intro = Ux.Caption(PosAppStrings.WriteoffIntro);
        intro.Margin = new Thickness(0, 0, 0, 8);
        body.Children.Add(intro);

        body.Children.Add(Ux.Section(PosAppStrings.WriteoffLinesTitle));
        var lines = new StackPanel { Margin = new Thickness(0, 4, 0, 8) };
        // A null item list renders no rows.
        foreach (var line in st.Items ?? System.Array.Empty<PosWriteoffItem>())
        {
            var name = new StackPanel();
            name.Children.Add(Ux.Text(line.ItemName, "Garvora.Text.Body", null, false, true));
            if (!string.IsNullOrWhiteSpace(line.OptionsText))
                name.Children.Add(Ux.Caption(line.OptionsText));
            var qty = Ux.Text("× " + PosWriteoff.Qty(line.Quantity), "Garvora.Text.Body", null, false, false);
            qty.Margin = new Thickness(12, 0, 0, 0);
            var row = Ux.Split(name, qty);
            row.Margin = new Thickness(0, 2, 0, 2);
            lines.Children.Add(row);
        }
        body.Children.Add(Ux.Group("pos-writeoff-lines", lines, PosAppStrings.WriteoffLinesTitle));

        body.Children.Add(Ux.Section(PosAppStrings.WriteoffReasonLabel));
        _reasons.Margin = new Thickness(0, 4, 0, 4);
        body.Children.Add(Ux.Group("pos-writeoff-reason", _reasons, PosAppStrings.WriteoffReasonLabel));
        // Runs while _busy is still false, so every chip starts enabled.
        RenderReasons();

        _note = new TextBox
        {
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
            MinHeight = 56,
            MaxHeight = 120,
            MaxLength = 500,
            Padding = new Thickness(8, 6, 8, 6),
            ToolTip = PosAppStrings.WriteoffNotePlaceholder,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        };
        AutomationProperties.SetAutomationId(_note, Ux.Id("pos-writeoff-note"));
        AutomationProperties.SetName(_note, PosAppStrings.WriteoffNoteLabel);
        AutomationProperties.SetHelpText(_note, PosAppStrings.WriteoffNotePlaceholder);
        body.Children.Add(Ux.Labeled(PosAppStrings.WriteoffNoteLabel, _note));
        body.Children.Add(Ux.Caption(PosAppStrings.WriteoffNotePlaceholder));

        _print = new CheckBox
        {
            Content = PosAppStrings.WriteoffPrintBlank,
            IsChecked = true,
            MinHeight = 40,
            VerticalContentAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 8, 0, 0),
        };
        AutomationProperties.SetAutomationId(_print, Ux.Id("pos-writeoff-print"));
        AutomationProperties.SetName(_print, PosAppStrings.WriteoffPrintBlank);
        body.Children.Add(_print);

        // Decided once from the opening state; Refresh does not add or remove this banner.
        if (st.NeedsApproval)
        {
            var notice = Ux.Banner(PosAppStrings.WriteoffNeedsApproval, BannerTone.Warning,
                Ux.Id("pos-writeoff-needs-approval"));
            if (notice is FrameworkElement fe) fe.Margin = new Thickness(0, 8, 0, 0);
            body.Children.Add(notice);
        }

        body.Children.Add(_status);
        // The footer is empty until Attach calls Refresh right after opening.
        Content = PosSheet.Frame(PosAppStrings.WriteoffTitle, body, Close, "pos-writeoff-modal", _footer);
        AutomationProperties.SetName(this, PosAppStrings.WriteoffTitle);
    }

    /// Attach the modal to a shell once; it opens itself when the model's state turns on.
    public static void Attach(PosShell shell, PosWriteoffModel model)
    {
        // Captured by the handler below; it tracks the one live view for this Attach call.
        PosWriteoffView? open = null;
        // Each state change is queued on the shell dispatcher, so view creation and updates happen
        // on the UI thread.
        model.State.Changed += st => shell.Dispatcher.BeginInvoke(() =>
        {
            if (!st.Open)
            {
                if (open is null) return;
                // open is cleared before closing, so a later Open state builds a fresh view
                // instead of refreshing the closed one.
                var closing = open;
                open = null;
                shell.Close(closing);
                return;
            }
            if (open is null)
            {
                open = new PosWriteoffView(model, st);
                shell.Open(open, "writeoff", SheetPlacement.Center, 520);
            }
            // Also runs for a newly built view, which fills its status and footer.
            open.Refresh(st);
        });
    }

    /// <summary>
    /// The shell may not dismiss the sheet while a write is busy.
    /// </summary>
    public bool CanDismiss => !_model.State.Value.Busy;

    /// Return confirms; it is ignored while a write is in flight.
    public bool OnEnter()
    {
        // Returns true even when Confirm returns early, so Enter is consumed either way.
        Confirm();
        return true;
    }

    public void OnClosed() => _model.Dismiss();

    private void Close() => _model.Dismiss();

    private void Confirm()
    {
        var st = _model.State.Value;
        // Returns early while busy or when Items is null or empty; a null item list fails the
        // pattern.
        if (st is not { Busy: false, Items.Count: > 0 }) return;
        // Not awaited: the outcome arrives through State and Refresh. A null note becomes an empty
        // string, and an unchecked or indeterminate box means no print.
        _model.ConfirmAsync(new PosWriteoffDraft(_reason, _note.Text ?? "",
            _print.IsChecked == true));
    }

    private void RenderReasons()
    {
        _reasons.Children.Clear();
        foreach (var id in PosWriteoff.Reasons)
        {
            var reason = id;
            var chip = Ux.Chip(PosWriteoffModel.ReasonLabel(reason), reason == _reason,
                "pos-writeoff-reason-" + reason, () =>
                {
                    if (_busy) return;
                    _reason = reason;
                    RenderReasons();
                });
            chip.IsEnabled = !_busy;
            _reasons.Children.Add(chip);
        }
    }

    private void Refresh(WriteoffUiState st)
    {
        // Chips are rebuilt only when the busy flag flips.
        if (_busy != st.Busy) { _busy = st.Busy; RenderReasons(); }
        _note.IsEnabled = !st.Busy;
        _print.IsEnabled = !st.Busy;
        // Cleared on each refresh, so an error disappears once the state no longer carries it.
        _status.Children.Clear();
        if (st.Error is { } error)
        {
            var label = Ux.Text(error, "Garvora.Text.Caption", Ux.Rgb(0xDC2626, 1), false, true);
            label.Margin = new Thickness(0, 8, 0, 0);
            _status.Children.Add(Ux.Group("pos-writeoff-error", label, error));
        }
        // Rebuilt on each refresh. Confirm shows an ellipsis while busy and is enabled only when
        // the state is not busy and has items, which matches the guard in Confirm.
        _footer.Content = PosSheet.Actions(
            Ux.Button(PosAppStrings.WriteoffCancel, Ux.Id("pos-writeoff-cancel"), Close, ButtonKind.Normal, !st.Busy),
            Ux.Button(st.Busy ? "…" : PosAppStrings.WriteoffConfirm, Ux.Id("pos-writeoff-confirm"), Confirm,
                ButtonKind.Primary, !st.Busy && st.Items is { Count: > 0 }));
    }
}
