/*
 * Shows a sheet for choosing which station set this device displays, driven by the observable
 * State of PosStationSetModel. Attach subscribes to state changes and handles each one on the
 * shell's dispatcher. It creates and opens a view when the state opens, closes and forgets it when
 * the state closes, and refreshes the open view otherwise. Refresh rebuilds the whole body from a
 * StationSetUiState, and each option row calls PickAsync with a set id, or null for the
 * all-stations row.
 */
using System.Windows;
using System.Windows.Controls;
using Garvora.Core.Canon;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;

namespace DravaTra.App.Screens;

/// <summary>Switch the handheld's displayed station set — a per-device
/// choice, one sheet: a row per own set, a row showing all stations, the
/// closed stations, and a hint.</summary>
public sealed class StationSetView : UserControl, IPosSheet
{
    private readonly PosStationSetModel _model;
    private readonly StackPanel _body = new();
    private readonly ContentControl _footer = new() { IsTabStop = false, Focusable = false };

    /// <summary>
    /// Private, so only Attach creates views; it renders the state current at construction before
    /// the sheet is shown.
    /// </summary>
    private StationSetView(PosStationSetModel model)
    {
        _model = model;
        Content = PosSheet.Frame(PosAppStrings.WinStationSetTitle, _body, model.Dismiss,
            "pos-kds-station-set-sheet", footer: _footer);
        Refresh(model.State.Value);
    }

    /// Opens the sheet when the model's state opens, closes it when the state
    /// closes, and refreshes the open sheet on every change.
    public static void Attach(PosShell shell, PosStationSetModel model)
    {
        // Captured by the handler, so each Attach call tracks at most one open sheet of its own.
        StationSetView? open = null;
        // Handling is queued on the shell's dispatcher, because WPF elements may only be touched
        // from the thread that owns them.
        model.State.Changed += st => shell.Dispatcher.BeginInvoke(() =>
        {
            if (!st.Open)
            {
                if (open is { } live)
                {
                    // Cleared before Close, so a later closed state finds nothing to close again.
                    open = null;
                    shell.Close(live);
                }

                return;
            }

            if (open is null)
            {
                open = new StationSetView(model);
                shell.Open(open, "kds-station-set", SheetPlacement.Center, 460);
            }

            open.Refresh(st);
        });
    }

    /// <summary>
    /// Dismissal is blocked while a pick is in progress.
    /// </summary>
    public bool CanDismiss => !_model.State.Value.Busy;
    public void OnClosed() => _model.Dismiss();

    /// One full-width choice row; the current one is checked.
    private Button Option(string label, bool current, string testId, string? setId, bool busy)
    {
        // A null setId means all stations; the current row gets a check mark and the Normal kind,
        // and every row is disabled while busy.
        var button = Ux.Wide(Ux.Button((current ? "✓ " : "") + label, Ux.Id(testId),
            () => _model.PickAsync(setId), current ? ButtonKind.Normal : ButtonKind.Quiet, enabled: !busy), 8);
        button.HorizontalContentAlignment = HorizontalAlignment.Left;
        return button;
    }

    private void Refresh(StationSetUiState st)
    {
        _body.Children.Clear();
        // The placeholder shows only while loading with no sets yet, so a refresh that already has
        // sets keeps them visible.
        if (st.Loading && st.OwnSets.Count == 0) _body.Children.Add(Ux.Caption("…"));
        foreach (var set in st.OwnSets)
            _body.Children.Add(Option(set.Name, set.Id == st.ActiveId, $"pos-kds-station-set-option-{set.Id}",
                set.Id, st.Busy));
        // The all-stations row appears only when own sets exist; it counts as current when no set
        // is active.
        if (st.OwnSets.Count > 0)
            _body.Children.Add(Option(PosAppStrings.WinStationSetAll, st.ActiveId is null,
                "pos-kds-station-set-option-none", null, st.Busy));
        if (st.Closed.Count > 0)
        {
            var line = PosAppStrings.WinStationSetClosed(string.Join(", ", st.Closed));
            _body.Children.Add(Ux.Group("pos-kds-station-closed", Ux.Text(line, "Garvora.Text.Body"), line));
        }

        if (st.Error is { } err)
            _body.Children.Add(Ux.Group("pos-kds-station-set-error", Ux.Caption(err), err));
        var hint = Ux.Caption(PosAppStrings.WinStationSetHint);
        hint.Margin = new Thickness(0, 12, 0, 0);
        _body.Children.Add(hint);
        _footer.Content = PosSheet.Actions(
            Ux.Button(PosAppStrings.PosCancel, null, _model.Dismiss, ButtonKind.Normal, enabled: !st.Busy));
    }
}
