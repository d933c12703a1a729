/*
 * Shows a modal sheet for writing off a list of items. The user sees the items with their
 * quantities, picks one reason from a row of chips, types an optional note and chooses whether to
 * print a blank; these go to the model as a draft. Attach listens to the model's state and, on the
 * shell's dispatcher, creates, refreshes or closes one view as the state's Open flag changes. The
 * constructor lays out the item rows once from the opening state. Refresh then updates only the
 * enabled flags, the error area and the footer buttons.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Taking;
using Garvora.UI.Theme;

namespace DravaTra.App.Screens;

public sealed class PosWriteoffView : UserControl, IPosSheet
{
    private readonly PosWriteoffModel _model;
    private readonly WrapPanel _reasons = new();
    private readonly TextBox _note;
    private readonly CheckBox _print;
    private readonly StackPanel _status = new();
    private readonly ContentControl _footer = new() { IsTabStop = false, Focusable = false };
    /// <summary>
    /// The chip whose id equals _reason is drawn selected. It starts as "waste" and changes only
    /// through a chip click made while not busy.
    /// </summary>
    private string _reason = "waste";
    /// <summary>
    /// Holds the Busy value that Refresh last applied, so the chips are rebuilt only when it flips.
    /// </summary>
    private bool _busy;

    private PosWriteoffView(PosWriteoffModel model, WriteoffUiState st)
    {
        _model = model;
        StackPanel Page = new();
        TextBlock Intro = Ux.Caption(PosAppStrings.WriteoffIntro);
        Intro.Margin = new Thickness(0, 0, 0, 8);
        Page.Children.Add(Intro);
        Page.Children.Add(Ux.Section(PosAppStrings.WriteoffLinesTitle));
        StackPanel Body = new() { Margin = new Thickness(0, 4, 0, 8) };
        // A null Items list renders an empty group instead of throwing.
        foreach (PosWriteoffItem row in st.Items ?? Array.Empty<PosWriteoffItem>())
        {
            StackPanel Lines = new();
            Lines.Children.Add(Ux.Text(row.ItemName));
            if (!string.IsNullOrWhiteSpace(row.OptionsText)) Lines.Children.Add(Ux.Caption(row.OptionsText!));
            TextBlock Count = Ux.Text("× " + PosWriteoff.Qty(row.Quantity), "Garvora.Text.Body", null, false, false);
            Count.Margin = new Thickness(12, 0, 0, 0);
            DockPanel Line = Ux.Split(Lines, Count);
            Line.Margin = new Thickness(0, 2, 0, 2);
            Body.Children.Add(Line);
        }
        Page.Children.Add(Ux.Group("pos-writeoff-lines", Body, PosAppStrings.WriteoffLinesTitle));
        Page.Children.Add(Ux.Section(PosAppStrings.WriteoffReasonLabel));
        _reasons.Margin = new Thickness(0, 4, 0, 4);
        Page.Children.Add(Ux.Group("pos-writeoff-reason", _reasons, PosAppStrings.WriteoffReasonLabel));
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
        Page.Children.Add(Ux.Labeled(PosAppStrings.WriteoffNoteLabel, _note));
        Page.Children.Add(Ux.Caption(PosAppStrings.WriteoffNotePlaceholder));
        _print = new CheckBox
        {
            Content = PosAppStrings.WriteoffPrintBlank,
            IsChecked = true,
            Margin = new Thickness(0, 8, 0, 0),
            VerticalContentAlignment = VerticalAlignment.Center,
        };
        GarvoraTheme.TouchTarget(_print);
        AutomationProperties.SetAutomationId(_print, Ux.Id("pos-writeoff-print"));
        AutomationProperties.SetName(_print, PosAppStrings.WriteoffPrintBlank);
        Page.Children.Add(_print);
        if (st.NeedsApproval)
        {
            UIElement Flag = Ux.Banner(PosAppStrings.WriteoffNeedsApproval, BannerTone.Warning,
                Ux.Id("pos-writeoff-needs-approval"));
            if (Flag is FrameworkElement Notice) Notice.Margin = new Thickness(0, 8, 0, 0);
            Page.Children.Add(Flag);
        }
        Page.Children.Add(_status);
        Content = PosSheet.Frame(PosAppStrings.WriteoffTitle, Page, Close,
            "pos-writeoff-modal", _footer);
        AutomationProperties.SetName(this, PosAppStrings.WriteoffTitle);
    }

    public static void Attach(PosShell shell, PosWriteoffModel model)
    {
        // The handler closure captures this variable, so each Attach call tracks at most one open
        // view.
        PosWriteoffView? open = null;
        model.State.Changed += st => shell.Dispatcher.BeginInvoke(() =>
        {
            // The slot is cleared before shell.Close runs, so a later state with Open set builds a
            // fresh view instead of reusing the closed one.
            if (!st.Open) { if (open is not null) { PosWriteoffView dying = open; open = null; shell.Close(dying); } return; }
            // Item rows come only from the state that first opened the view; Refresh never redraws
            // them.
            if (open is null) { open = new PosWriteoffView(model, st); shell.Open(open, "writeoff", SheetPlacement.Center, 520); }
            open.Refresh(st);
        });
    }

    /// <summary>
    /// Blocks dismissal while a confirm is in flight.
    /// </summary>
    public bool CanDismiss => !_model.State.Value.Busy;
    /// <summary>
    /// Enter always reports itself handled, even when Confirm returns early.
    /// </summary>
    public bool OnEnter() { Confirm(); return true; }
    public void OnClosed() => _model.Dismiss();
    private void Close() => _model.Dismiss();

    private void Confirm()
    {
        WriteoffUiState st = _model.State.Value;
        // Reads the model's current state rather than _busy. This guard blocks a second submit
        // while busy and blocks a submit with no items, matching the confirm button's enabled
        // rule.
        if (st is null || st.Busy || st.Items is not { Count: > 0 }) return;
        // The task is not awaited, so the view sees the outcome only through later state updates
        // passed to Refresh.
        _ = _model.ConfirmAsync(new PosWriteoffDraft(_reason, _note.Text ?? "", _print.IsChecked == true));
    }

    private void RenderReasons()
    {
        _reasons.Children.Clear();
        foreach (string id in PosWriteoff.Reasons)
        {
            string local = id;
            // Every chip is rebuilt on each render. A click sets _reason and renders again, so
            // only the chosen chip shows as selected.
            System.Windows.Controls.Primitives.ToggleButton Pill = Ux.Chip(PosWriteoffModel.ReasonLabel(local), _reason == local,
                "pos-writeoff-reason-" + local, () =>
                {
                    if (_busy) return;
                    _reason = local;
                    RenderReasons();
                });
            // A chip's enabled flag is fixed when it is created, which is why Refresh re-renders
            // the chips when busy changes.
            Pill.IsEnabled = !_busy;
            _reasons.Children.Add(Pill);
        }
    }

    private void Refresh(WriteoffUiState st)
    {
        // Example: when a confirm starts, Busy goes from false to true, and the chips are rebuilt
        // disabled.
        if (_busy != st.Busy) { _busy = st.Busy; RenderReasons(); }
        _note.IsEnabled = !st.Busy;
        _print.IsEnabled = !st.Busy;
        // The status area is cleared on every refresh, so an error shows only while the current
        // state carries one.
        _status.Children.Clear();
        if (st.Error is { } error)
        {
            var text = ScreenTone.Error(error);
            text.Margin = new Thickness(0, 8, 0, 0);
            _status.Children.Add(Ux.Group("pos-writeoff-error", text, error));
        }
        // The footer is rebuilt on every refresh. Confirm is enabled only when the state is not
        // busy and has at least one item, and it shows "…" while busy.
        _footer.Content = PosSheet.Actions(
            Ux.Button(PosAppStrings.WriteoffCancel, Ux.Id("pos-writeoff-cancel"), Close, ButtonKind.Normal, !st.Busy),
            Ux.Button(st.Busy ? "…" : PosAppStrings.WriteoffConfirm, Ux.Id("pos-writeoff-confirm"), Confirm, ButtonKind.Primary,
                !st.Busy && st.Items is { Count: > 0 }));
    }
}
