using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using DravaTra.App.Design.Commands;
using DravaTra.App.Design.Shell;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Display;

namespace DravaTra.App.Design.CustomerScreen;

/// <summary>
/// Design mode's customer screen step: which blocks the screen shows and in what order, the ticket side and the
/// text size, with a live preview of each phase. Every change is one op of the design session (undo, redo and
/// save are the session's); Reset drops the workspace's own setting so the location's applies again.
/// </summary>
public sealed class PosCustomerScreenSheet : UserControl, IPosSheet
{
    private readonly PosDesignMode _mode;
    private readonly PosDesignEditor _ed;
    private readonly PosCsDesignTexts _t;
    private readonly StackPanel _col = new();
    private readonly ContentControl _foot = new() { IsTabStop = false, Focusable = false };
    private readonly PosCsSheetFit _fit;
    private string _phase = "ticket";
    private bool _renderQueued;

    internal PosCustomerScreenSheet(PosDesignMode mode, PosDesignEditor ed)
    {
        _mode = mode;
        _ed = ed;
        _t = new PosCsDesignTexts(mode.Shell.Session.Text);
        _fit = new PosCsSheetFit(this, mode.Shell.Session.Log);
        var title = ed.Names.WindowName(PosCustomerScreenDesign.Window) ?? PosAppStrings.DesignModeNamesWindowCustomerScreen;
        Content = PosSheet.Frame($"{PosAppStrings.DesignModeWindow} · {title}", _col, () => mode.Shell.Close(this),
            "pos-dm-cs-sheet", footer: _foot, scrolls: true, shared: true);
        AutomationProperties.SetItemStatus(this, PosCustomerScreenDesign.Window);
        // The session changes under every op, undo and redo, and the layout follows the sheet's size.
        Loaded += (_, _) => { mode.Changed += QueueRender; QueueRender(); };
        Unloaded += (_, _) => mode.Changed -= QueueRender;
        SizeChanged += (_, e) => { if (Math.Abs(e.NewSize.Width - e.PreviousSize.Width) > 1 || Math.Abs(e.NewSize.Height - e.PreviousSize.Height) > 40) QueueRender(); };
        Render();
    }

    /// <summary>Touch-target floor: 9 mm where the screen reports its density, never under 48.</summary>
    private double Min => Math.Max(48, _mode.Shell.Session.ScreenDipPerMm is > 0 and var dpmm ? dpmm * 9 : 48);

    private void QueueRender()
    {
        if (_renderQueued) return;
        _renderQueued = true;
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => { _renderQueued = false; Render(); }));
    }

    /// <summary>The setting being edited: the workspace's own (as the session has it now), else the location's, else the defaults.</summary>
    private PosCsEditable? Editable() => _mode.Session is { Closed: false } s
        ? PosCustomerScreenDesignRules.Editable(s.Start.File, s.Current["design"] as JsonObject ?? [])
        : null;

    private void Render()
    {
        _col.Children.Clear();
        if (_mode.Session is not { Closed: false } session || Editable() is not { } edit)
        {
            _col.Children.Add(Ux.Muted(_t.SourceNone));
            _foot.Content = null;
            return;
        }
        var section = edit.Section;
        var width = ActualWidth > 0 ? ActualWidth : PosCsSheetRules.SheetWidth(_mode.Shell.ActualWidth);
        var two = PosCsSheetRules.TwoColumns(width);
        var previewFirst = !two && PosCsSheetRules.PreviewFirst(ActualHeight > 0 ? ActualHeight : _mode.Shell.ActualHeight);

        var editors = Ux.Column(8, Ux.Caption(_t.SourceName(edit.Source)), Blocks(section), Options(section));
        var preview = Preview(section, two ? PosCsSheetRules.BoardMax : width < PosCsSheetRules.NarrowWidth ? PosCsSheetRules.BoardNarrow : PosCsSheetRules.BoardMax);
        if (two)
        {
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            editors.Margin = new Thickness(0, 0, 12, 0);
            Grid.SetColumn(preview, 1);
            grid.Children.Add(editors);
            grid.Children.Add(preview);
            _col.Children.Add(grid);
        }
        else if (previewFirst) { _col.Children.Add(preview); _col.Children.Add(editors); }
        else { _col.Children.Add(editors); _col.Children.Add(preview); }

        _foot.Content = PosSheet.Actions(
            Button("↶", PosCsSheetRules.UndoId, _mode.Undo, session.CanUndo),
            Button("↷", PosCsSheetRules.RedoId, _mode.Redo, true),
            Button(PosAppStrings.DesignModeReset, PosCsSheetRules.ResetId, Reset,
                PosCustomerScreenDesignRules.ResetOp(session.Current["design"] as JsonObject ?? []) is not null),
            Button("💾", PosCsSheetRules.SaveId, _mode.OpenSave, session.Dirty, ButtonKind.Primary));
        _fit.Queue(two ? "two" : previewFirst ? "preview-first" : "editors-first", Min);
    }

    private Button Button(string text, string id, Action act, bool enabled, ButtonKind kind = ButtonKind.Normal)
    {
        var b = Ux.Button(text, id, act, kind, enabled);
        b.MinHeight = Min;
        b.MinWidth = Min;
        return b;
    }

    /// <summary>One row per block: its show toggle (a required block stays on) and, for an orderable one, up and down.</summary>
    private UIElement Blocks(JsonObject section)
    {
        var col = Ux.Column(4, Ux.Section(_t.Blocks));
        foreach (var row in PosCustomerScreenDesignRules.Rows(section))
        {
            var tail = PosCustomerScreenDesignRules.Tail(row.Id);
            var name = _t.Block(row.Id);
            var show = Ux.Chip((row.Required ? "🔒 " : "") + name, row.On, "pos-dm-row-show-" + tail, () =>
            {
                if (!row.Required) Stage(section, PosCustomerScreenDesignRules.SetBlock(section, row.Id, !row.On));
            });
            show.MinHeight = Min;
            var line = new DockPanel { LastChildFill = true };
            if (row.Orderable)
            {
                var down = Button("▼", "pos-dm-row-down-" + tail, () => Stage(section, PosCustomerScreenDesignRules.Shift(section, row.Id, 1)), row.CanDown);
                var up = Button("▲", "pos-dm-row-up-" + tail, () => Stage(section, PosCustomerScreenDesignRules.Shift(section, row.Id, -1)), row.CanUp);
                DockPanel.SetDock(down, Dock.Right);
                DockPanel.SetDock(up, Dock.Right);
                line.Children.Add(down);
                line.Children.Add(up);
            }
            show.HorizontalAlignment = HorizontalAlignment.Left;
            line.Children.Add(show);
            col.Children.Add(Ux.Group("pos-dm-cs-row-" + tail, line, name));
        }
        return col;
    }

    private UIElement Options(JsonObject section)
    {
        var (side, size) = PosCustomerScreenDesignRules.Options(section);
        return Ux.Column(6,
            Ux.Labeled(_t.Side, Ux.Segmented("pos-dm-cs-side", _t.Side, [.. CustomerScreenCatalog.Sides.Select(s =>
                (_t.SideName(s), s == side, (Action)(() =>
                {
                    _phase = PosCsSheetRules.PhaseAfterSide(_phase);
                    Stage(section, PosCustomerScreenDesignRules.SetSide(section, s));
                })))])),
            Ux.Labeled(_t.TextSize, Ux.Segmented("pos-dm-cs-text-size", _t.TextSize, [.. CustomerScreenCatalog.TextSizes.Select(s =>
                (_t.TextSizeName(s), s == size, (Action)(() => Stage(section, PosCustomerScreenDesignRules.SetTextSize(section, s)))))])));
    }

    /// <summary>The screen as the customer will see it in the chosen phase, and where the real screen is shown.</summary>
    private FrameworkElement Preview(JsonObject section, double boardHeight)
    {
        var phases = Ux.Segmented("pos-dm-cs-phase", _t.Preview, [.. CustomerScreenDemo.Phases.Select(p =>
            (_t.PhaseName(p), p == _phase, (Action)(() => { _phase = p; Render(); })))]);
        var input = CustomerScreenDemo.Input(PosCustomerScreenDesignRules.PreviewSite(section), _phase)
            with { PlaceName = _mode.Shell.Session.CurrentLocation?.DisplayName, Locale = _mode.Shell.Session.Locale };
        var board = Ux.Group("pos-dm-cs-preview-board",
            PosCustomerScreen.PreviewBoard(PosCustomerScreen.PictureOf(input, _phase), _mode.Shell.Session.Locale), _t.Preview);
        board.Height = Math.Clamp(boardHeight, PosCsSheetRules.BoardMin, PosCsSheetRules.BoardMax);
        board.Margin = new Thickness(0, 6, 0, 6);
        var where = _mode.Shell.Window.CustomerScreen?.ShownMonitorNumber() is { } n ? _t.PreviewOnMonitor(n) : _t.PreviewHere;
        return Ux.Column(4, Ux.Section(_t.Preview), phases, board, Ux.Caption(where));
    }

    /// <summary>
    /// Stages <paramref name="next"/> as one op against <paramref name="current"/>; nothing when only the revision
    /// would change. A shown block the phase no longer has moves the preview to a phase that shows it.
    /// </summary>
    private void Stage(JsonObject current, JsonObject next)
    {
        var op = PosCustomerScreenDesignRules.Op(current, next, PosCustomerScreenDesignRules.Rev(current), _mode.ContextNow().Now);
        if (op is null) return;
        foreach (var row in PosCustomerScreenDesignRules.Rows(next))
            if (row.On && !PosCustomerScreenDesignRules.Rows(current).Any(r => r.Id == row.Id && r.On))
                _phase = PosCsSheetRules.PhaseAfterBlock(_phase, row.Id);
        _ed.Apply(op, null);
        QueueRender();
    }

    /// <summary>Drops the workspace's own setting; the location's (or the defaults) apply again.</summary>
    private void Reset()
    {
        if (_mode.Session is not { Closed: false } s
            || PosCustomerScreenDesignRules.ResetOp(s.Current["design"] as JsonObject ?? []) is not { } op) return;
        _ed.Apply(op, null);
        QueueRender();
    }
}
