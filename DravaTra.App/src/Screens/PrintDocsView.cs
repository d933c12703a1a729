/*
 * Builds the WPF sheet where print document settings are chosen and edited: a three-column grid
 * holds scroll viewers for the document list, the editor and the preview. ArrangeColumns sets
 * their widths and visibility from a layout that PrintDocsFit picks from the window width. All
 * content is rebuilt from the model: its Changed event runs OnModel, which redraws every area
 * through Render. While a text box is being typed into, the _quiet flag limits that redraw to the
 * preview and footer. Editor controls only call model setters. Printer lists load once in the
 * background and then redraw the editor. Static helpers draw schematic tape, sheet and label
 * previews and turn an uploaded image into grayscale bytes.
 */
using System.Globalization;
using System.IO;
using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DravaTra.App.Session;
using Garvora.UI.Automation;
using DravaTra.App.Ui;
using Garvora.UI.Controls;
using Garvora.UI.Input;
using Garvora.Orders.Bill;
using DravaTra.Money;
using DravaTra.Print;
using DravaTra.Sync;
using DravaTra.Taking;
using Microsoft.Win32;
using static DravaTra.App.Session.PosPrintDocsModel;
using Button = System.Windows.Controls.Button;
using Orientation = System.Windows.Controls.Orientation;
using MessageBox = Garvora.UI.Controls.GarvoraDialogs;

namespace DravaTra.App.Screens;

/// <summary>
/// Экран печатных документов на кассе: список, редактор и превью. Раскладку выбирает ширина окна.
/// </summary>
public sealed class PrintDocsView : UserControl, IPosSheet
{
    /// <summary>
    /// Shell that hosts the sheet. The view uses it to close itself, to show flash messages and to
    /// reach the session for locale, location, printer lists and the lifetime token given to
    /// background loads.
    /// </summary>
    private readonly PosShell _shell;
    /// <summary>
    /// Model holding all selection and draft state. Every render reads _m.Ui and the effective
    /// settings from it, and every control writes back only through its setter methods.
    /// </summary>
    private readonly PosPrintDocsModel _m;
    /// <summary>
    /// Word set built from the session locale. _w supplies most editor labels, while _fw supplies
    /// the preview toggle and the shortcut tooltips.
    /// </summary>
    private readonly PosPrintDocsWords _w;
    private readonly Grid _grid = new();
    private readonly ContentControl _list = new();
    private readonly ContentControl _editor = new();
    private readonly ContentControl _preview = new();
    private readonly ContentControl _footer = new();
    /// <summary>
    /// The three viewers stay in grid columns 0, 1 and 2 for the whole life of the view.
    /// ArrangeColumns changes only column widths, visibility and the editor's right margin.
    /// </summary>
    private readonly ScrollViewer _listScroll;
    private readonly ScrollViewer _editScroll;
    private readonly ScrollViewer _prevScroll;
    private readonly PrintDocsFitWords _fw;
    /// <summary>
    /// Set only by the footer's preview toggle on the Steps layout. When true and the list step is
    /// not active, ArrangeColumns shows the preview column alone in place of the editor.
    /// </summary>
    private bool _previewStep;
    /// <summary>
    /// Written by FitHost from the host height. It switches the editor to a denser header and level
    /// row. Relayout redraws when it flips, even if the layout stays the same.
    /// </summary>
    private bool _compact;
    /// <summary>
    /// True only inside the search and text field TextChanged handlers while they call the model.
    /// OnModel then redraws just the preview and footer, so the focused text box is not replaced.
    /// </summary>
    private bool _quiet;
    /// <summary>
    /// Null means no load has started. LoadPrinters sets an empty list at once and swaps in the
    /// fetched list later, so the null checks in PrinterField and PrinterTab start at most one
    /// load.
    /// </summary>
    private IReadOnlyList<LocationPrinter>? _printers;
    /// <summary>
    /// Window whose SizeChanged is subscribed in Loaded. It is kept so OnClosed can detach that
    /// handler, and it acts as a flag so that repeated Loaded events subscribe only once.
    /// </summary>
    private Window? _host;

    /// <summary>id пустого результата поиска.</summary>
    private const string SearchEmptyId = "pos-print-docs-search-empty";

    /// <summary>id кнопки «Сбросить» пустого поиска.</summary>
    private const string SearchResetId = "pos-print-docs-search-reset";

    /// <summary>id поля подачи бумаги после документа.</summary>
    private const string FeedBottomId = "pos-print-docs-feed-bottom";

    // Узкое окно — список, редактор, превью по очереди, широкое — рядом. Решает ширина, не высота.
    private PrintDocsLayout _layout = PrintDocsLayout.Trio;

    /// <summary>
    /// Read from the model on each access rather than stored, so every render uses whatever
    /// _m.Texts returns at that moment.
    /// </summary>
    private PosPrintDocsTexts T => _m.Texts;

    /// <summary>
    /// Read-only view of the current layout for code in the same assembly.
    /// </summary>
    internal PrintDocsLayout LayoutMode => _layout;

    /// <summary>Открывает экран печатных документов.</summary>
    public static void Open(PosShell shell, string kind = null)
    {
        // The model is looked up for the session with an approval callback. The callback asks the
        // operator for a DiscountOver approval tagged "print-docs" and yields true only when that
        // request returns a non-null result.
        PosPrintDocsModel model = DravaTra.App.Session.PosPrintDocsModels.For(shell.Session,
            async () => await shell.Models.Operator.RequestApprovalAsync(
                ApprovalKind.DiscountOver, "print-docs") != null);
        // Registers the sheet under "pos-print-docs", centred, with 1480, the same figure
        // WindowWidth falls back to before anything is measured.
        shell.Open(new PrintDocsView(shell, model, kind), "pos-print-docs",
            Ui.SheetPlacement.Center, 1480);
    }

    internal PrintDocsView(PosShell shell, PosPrintDocsModel model, string kind)
    {
        _shell = shell;
        _m = model;
        _w = new PosPrintDocsWords(shell.Session.Locale);
        _fw = new PrintDocsFitWords(shell.Session.Locale);
        // Three plain columns start as equal stars. ArrangeColumns overwrites their widths in the
        // first Render, so these defaults never decide what is shown.
        _grid.ColumnDefinitions.Add(new ColumnDefinition());
        _grid.ColumnDefinitions.Add(new ColumnDefinition());
        _grid.ColumnDefinitions.Add(new ColumnDefinition());
        // List and editor viewers carry a 12-unit right gap to separate the columns. The editor's
        // gap is recomputed per layout in ArrangeColumns, while the list keeps this one.
        _listScroll = new ScrollViewer
        {
            Content = _list,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Margin = new Thickness(0, 0, 12, 0),
        };
        _editScroll = new ScrollViewer
        {
            Content = _editor,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Margin = new Thickness(0, 0, 12, 0),
        };
        _prevScroll = new ScrollViewer
        {
            Content = _preview,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
        };
        // The list needs no SetColumn call because column 0 is the default.
        Grid.SetColumn(_editScroll, 1);
        Grid.SetColumn(_prevScroll, 2);
        _grid.Children.Add(_listScroll);
        _grid.Children.Add(_editScroll);
        _grid.Children.Add(_prevScroll);
        // Both the frame's close control and OnBack go through CloseAskedAsync, so every way of
        // closing runs the same unsaved-changes check.
        Content = PosSheet.Frame(T.Title, _grid, () => CloseAskedAsync(), "pos-print-docs",
            footer: _footer, closeId: "pos-print-docs-close");
        AutomationProperties.SetName(this, T.Title);
        // This is only an initial floor. FitHost replaces MinHeight and MaxHeight once a host
        // window reports a measured size.
        MinHeight = 560;
        // Changed is subscribed before Open(kind), so a change raised while opening already
        // reaches OnModel. The explicit Render below draws the screen in any case.
        _m.Changed += OnModel;
        _m.Open(kind);
        // Before the view sits in a window, WindowWidth falls back to ActualWidth + 32 or to 1480,
        // so this first layout is provisional. Loaded calls Relayout again once the real window is
        // known.
        _layout = PrintDocsFit.Layout(WindowWidth());
        // PreviewKeyDown is a tunnelling event, so the shortcuts are seen before a focused text
        // box can consume Ctrl+S or Ctrl+P.
        PreviewKeyDown += OnKeys;
        Render();
        // Size changes of the view itself recheck the layout. Relayout redraws only when the
        // layout or compactness actually changes.
        SizeChanged += (_, _) => Relayout();
        // WPF can raise Loaded more than once for the same element. The _host null check keeps the
        // window handler from being attached twice.
        Loaded += (_, _) =>
        {
            if (Window.GetWindow(this) is { } window && _host == null)
            {
                _host = window;
                window.SizeChanged += OnHostSize;
            }

            // Runs on every Loaded, because the window size is known only now and may differ from
            // the guess made in the constructor.
            Relayout();
        };
    }

    /// <summary>
    /// A named method rather than a lambda, so that OnClosed can remove exactly this handler.
    /// </summary>
    private void OnHostSize(object sender, SizeChangedEventArgs e) => Relayout();

    /// <summary>
    /// Высоту и ширину листа задаёт окно-хост: его содержимое, а если оно ещё не измерено — само окно.
    /// </summary>
    private void FitHost()
    {
        // Without a window there is nothing to fit to, and the sheet keeps its current limits.
        if (Window.GetWindow(this) is not { } window)
        {
            return;
        }

        // The window's content is preferred because the window's own size includes its frame. The
        // window size is used only while the content still reports zero.
        FrameworkElement frame = window.Content as FrameworkElement;
        double height = frame is { ActualHeight: > 0 } ? frame.ActualHeight : window.ActualHeight;
        double width = frame is { ActualWidth: > 0 } ? frame.ActualWidth : window.ActualWidth;
        // Both sizes must be positive. Otherwise the height band and the width cap would be
        // computed from an unmeasured window.
        if (height <= 0 || width <= 0)
        {
            return;
        }

        // Compactness and the height band both come from the same measured height. Relayout
        // compares the flag before and after this call.
        _compact = PrintDocsFit.Compact(height);
        (double min, double max) = PrintDocsFit.Height(height);
        MaxHeight = max;
        MinHeight = min;
        // The sheet may be at most 32 units narrower than the host, but never narrower than 300. A
        // 1000-wide host gives 968, and a 250-wide host still gives 300.
        MaxWidth = Math.Max(300, width - 32);
    }

    /// <summary>
    /// Горячие клавиши: Ctrl+S сохраняет документ, Ctrl+P — пробная печать.
    /// </summary>
    private void OnKeys(object sender, KeyEventArgs e)
    {
        // Modifiers must equal Control exactly, so Ctrl+Shift+S is ignored. Shortcuts also do
        // nothing when no document is selected or while the model reports Busy.
        if (Keyboard.Modifiers != ModifierKeys.Control || _m.Ui.Kind == null || _m.Ui.Busy)
        {
            return;
        }

        // This is the same gate as the footer's Save button: something changed or editing is still
        // locked, and there are no code errors. When it fails, the key is left unhandled for other
        // handlers.
        if (e.Key == Key.S && (_m.Ui.Dirty || !_m.Ui.Unlocked) && !_m.HasCodeErrors)
        {
            _ = _m.SaveAsync();
            e.Handled = true;
        }
        else if (e.Key == Key.P)
        {
            // Test print needs only a selection, not a change. Like Save, it is started without
            // awaiting, so the key handler returns at once.
            _ = _m.TestPrintAsync();
            e.Handled = true;
        }
    }

    /// <summary>
    /// Ширина для выбора раскладки: окно-хост, иначе собственная ширина с полями.
    /// </summary>
    private double WindowWidth()
    {
        // A measured host window wins, and its full width is what PrintDocsFit.Layout receives.
        if (Window.GetWindow(this) is { ActualWidth: > 0 } window)
        {
            return window.ActualWidth;
        }

        // Without a window, the view's own width plus 32 stands in for the window, the inverse of
        // the 32 subtracted in FitHost: an own width of 968 gives 1000. With nothing measured, the
        // result is 1480.
        return ActualWidth > 0 ? ActualWidth + 32 : 1480;
    }

    /// <summary>
    /// Пересчёт раскладки при смене размера; перерисовка — только если раскладка или компактность сменились.
    /// </summary>
    private void Relayout()
    {
        // Captured before FitHost because FitHost rewrites _compact. Comparing afterwards tells
        // whether the compact state flipped.
        bool compactWas = _compact;
        FitHost();
        PrintDocsLayout layout = PrintDocsFit.Layout(WindowWidth());
        // Skipping the redraw when nothing changed keeps typed text, focus and scroll positions
        // while the window is resized within one layout band.
        if (layout == _layout && compactWas == _compact)
        {
            return;
        }

        _layout = layout;
        Render();
    }

    /// <summary>Ширины и видимость колонок по раскладке и текущему шагу.</summary>
    private void ArrangeColumns()
    {
        // On any layout other than Trio, the list is shown alone when the model asks for the list
        // step or when nothing is selected yet. On Trio the list always sits beside the editor.
        bool listStep = _layout != PrintDocsLayout.Trio && (_m.Ui.ListStep || _m.Ui.Kind == null);
        // The preview-only step exists only on the Steps layout, only after leaving the list, and
        // only while the footer toggle has set _previewStep.
        bool backlogStep = _layout == PrintDocsLayout.Steps && !listStep && _previewStep;
        ColumnDefinitionCollection cols = _grid.ColumnDefinitions;
        // Trio: the list is a fixed 280, the editor takes the rest but not less than 380, and the
        // preview is sized to its content.
        if (_layout == PrintDocsLayout.Trio)
        {
            cols[0].Width = new GridLength(280);
            cols[1].Width = new GridLength(1, GridUnitType.Star);
            cols[1].MinWidth = 380;
            cols[2].Width = GridLength.Auto;
        }
        else if (backlogStep)
        {
            // Preview-only step: list and editor collapse to zero and the preview fills the width.
            cols[0].Width = new GridLength(0);
            cols[1].Width = new GridLength(0);
            cols[1].MinWidth = 0;
            cols[2].Width = new GridLength(1, GridUnitType.Star);
        }
        else if (listStep)
        {
            // List step: the list fills the width, and the editor and preview collapse.
            cols[0].Width = new GridLength(1, GridUnitType.Star);
            cols[1].Width = new GridLength(0);
            cols[1].MinWidth = 0;
            cols[2].Width = new GridLength(0);
        }
        else
        {
            // Editor step. On Steps the editor stands alone with no minimum. On any other non-Trio
            // layout, the preview stays at content width beside an editor of at least 320.
            bool wide = _layout == PrintDocsLayout.Steps;
            cols[0].Width = new GridLength(0);
            cols[1].Width = new GridLength(1, GridUnitType.Star);
            cols[1].MinWidth = wide ? 0 : 320;
            cols[2].Width = wide ? new GridLength(0) : GridLength.Auto;
        }

        // The preview is visible on Trio, on the editor step of non-Steps layouts, and on the
        // preview-only step. The editor keeps its 12-unit gap only when the preview can sit beside
        // it.
        bool split = _layout == PrintDocsLayout.Trio || (!listStep && _layout != PrintDocsLayout.Steps) || backlogStep;
        _listScroll.Visibility = _layout == PrintDocsLayout.Trio || listStep ? Visibility.Visible : Visibility.Collapsed;
        _editScroll.Visibility = _layout == PrintDocsLayout.Trio || (!listStep && !backlogStep)
            ? Visibility.Visible : Visibility.Collapsed;
        _prevScroll.Visibility = split ? Visibility.Visible : Visibility.Collapsed;
        _editScroll.Margin = new Thickness(0, 0, split ? 12 : 0, 0);
    }

    /// <summary>
    /// Reports back navigation as handled in every case. Whether the sheet really closes is decided
    /// later by the unsaved-changes dialog.
    /// </summary>
    public bool OnBack()
    {
        _ = CloseAskedAsync();
        return true;
    }

    /// <summary>
    /// Removes both handlers this view added: the model's Changed and the host window's
    /// SizeChanged.
    /// </summary>
    public void OnClosed()
    {
        _m.Changed -= OnModel;
        if (_host != null)
        {
            _host.SizeChanged -= OnHostSize;
        }
    }

    private void OnModel()
    {
        // Changed may be raised off the UI thread. The call is then reposted to the dispatcher and
        // this invocation returns, so the body below always runs on the UI thread.
        if (!Dispatcher.CheckAccess())
        {
            _ = Dispatcher.BeginInvoke(OnModel);
            return;
        }

        // Only the synchronous path can see _quiet as true. A call reposted through BeginInvoke
        // runs after the typing handler's finally has cleared the flag, so it gets a full Render.
        if (_quiet) // ввод поля: без Render — иначе каждая буква перестраивает экран
        {
            RenderPreview();
            RenderFooter();
            return;
        }

        Render();
    }

    /// <summary>Изменено — спросить, как остальные экраны; чистый закрывается сразу.</summary>
    private async Task CloseAskedAsync()
    {
        // The question is asked only when there are unsaved changes. A false result keeps the
        // sheet open, and a true result falls through to closing. A clean sheet closes without
        // asking.
        if (_m.Ui.Dirty && !await MessageBox.ShowAsync(this, new GarvoraDialog
        {
            Title = T.DiscardTitle,
            Content = MessageBox.Message(T.DiscardTitle),
            PrimaryText = T.DiscardDrop,
            SecondaryText = T.DiscardKeep,
            IsDestructive = true,
            PrimaryTestId = "pos-print-docs-discard-drop",
            SecondaryTestId = "pos-print-docs-discard-keep",
        }))
        {
            return;
        }

        _shell.Close(this);
    }

    private void Render()
    {
        // Columns are arranged first. Each of the four renderers then replaces its area's content
        // wholesale, which is why the typing paths use _quiet instead of this method.
        ArrangeColumns();
        RenderList();
        RenderEditor();
        RenderPreview();
        RenderFooter();
    }

    private void RenderList()
    {
        // A fresh column and search box are built on each full render, and the box starts from
        // _m.Ui.Search.
        StackPanel col = new();
        TextBox search = Ux.Input("pos-print-docs-search", _w.Search, _m.Ui.Search);
        search.Margin = new Thickness(0, 0, 0, 6);
        search.MinHeight = 44;
        search.TextChanged += (_, _) =>
        {
            // Guards against echo. When the model already holds this text, as after the
            // empty-result reset button, the handler does nothing.
            if (search.Text == _m.Ui.Search)
            {
                return;
            }

            // Under _quiet the model's Changed only redraws the preview and footer, so the list is rebuilt
            // here by hand. RenderDocs re-adds this same TextBox as the first child, which keeps
            // focus and caret while the user types.
            _quiet = true;
            // The finally clears _quiet even if SetSearch throws. Otherwise every later model
            // change would skip the full render.
            try { _m.SetSearch(search.Text); } finally { _quiet = false; }
            RenderDocs(col, search);
        };
        RenderDocs(col, search);
        // The list area holds a single group built here. Later keystrokes refill col in place
        // without rebuilding this group.
        _list.Content = Ux.Group("pos-print-docs-list", col, T.Title);
    }

    /// <summary>Список документов: без поиска — «Недавние» и группы, с запросом — только отобранные.</summary>
    private void RenderDocs(StackPanel col, TextBox search)
    {
        // The search box is detached and re-added as the first child on every refill, so the same
        // instance stays in the tree.
        col.Children.Clear();
        col.Children.Add(search);
        // A query of only spaces counts as no search, so the recent chips and full groups stay
        // visible.
        bool searching = _m.Ui.Search.Trim().Length > 0;
        // Recent chips appear only without a query, and only for kinds that Def still knows. An
        // unknown kind is skipped rather than shown blank.
        if (!searching && _m.Recent() is { Count: > 0 } recent)
        {
            WrapPanel chips = new() { Margin = new Thickness(0, 0, 0, 6) };
            chips.Children.Add(Ux.Caption(_w.Recent + ":  "));
            foreach (string kind in recent)
            {
                PrintDocDef? def = Def(kind);
                if (def != null)
                {
                    chips.Children.Add(Touch(Ux.Chip(_m.Title(def.Title), _m.Ui.Kind == kind, $"pos-print-docs-recent-{kind}", () => _m.Select(kind))));
                }
            }

            col.Children.Add(Ux.Group("pos-print-docs-recent", chips, _w.Recent));
        }

        // A new box starts whenever doc.Group differs from the previous document's group. Groups
        // A, A, B give two boxes, while A, B, A give three, two of them titled A with the same
        // test id.
        string? open = null;
        StackPanel? box = null;
        IReadOnlyList<PrintDocDef> visible = _m.VisibleDocs();
        foreach (PrintDocDef doc in visible)
        {
            if (doc.Group != open)
            {
                open = doc.Group;
                box = new StackPanel { Margin = new Thickness(0, 6, 0, 4) };
                box.Children.Add(Ux.Section(_m.GroupTitle(doc.Group)));
                col.Children.Add(Ux.Group("pos-print-docs-group-" + doc.Group, box, _m.GroupTitle(doc.Group)));
            }

            string kind = doc.Kind;
            // A trailing bullet marks kinds overridden here. The tooltip and the caption added
            // below repeat this in words.
            string title = _m.Title(doc.Title) + (_m.OverriddenHere(kind) ? " •" : "");
            ToggleButton item = Ux.ListItem(title, $"pos-print-docs-doc-{kind}", () => _m.Select(kind), _m.Ui.Kind == kind);
            item.HorizontalAlignment = HorizontalAlignment.Stretch;
            item.HorizontalContentAlignment = HorizontalAlignment.Left;
            item.MinHeight = 44;
            // The plain title passed to ListItem is replaced by a wrapping TextBlock, so long
            // titles break across lines within the 44-unit minimum height.
            item.Content = new TextBlock
            {
                Text = title,
                TextWrapping = TextWrapping.Wrap,
                TextTrimming = TextTrimming.CharacterEllipsis,
            };
            item.ToolTip = _m.OverriddenHere(kind) ? _m.Title(doc.Title) + " — " + T.Overridden : _m.Title(doc.Title);
            box!.Children.Add(item);
            if (_m.OverriddenHere(kind))
            {
                box.Children.Add(Ux.Caption("  " + T.Overridden).TestId($"pos-print-docs-overridden-{kind}"));
            }
        }

        // Наклейки — отдельной группой после документов.
        IReadOnlyList<LabelDoc> labels = _m.LabelDocs();
        // Labels follow all documents in one group of their own, and they select through
        // SelectLabel instead of Select.
        if (labels.Count > 0)
        {
            StackPanel labelBox = new() { Margin = new Thickness(0, 6, 0, 4) };
            labelBox.Children.Add(Ux.Section(_m.LabelGroupTitle()));
            foreach (LabelDoc label in labels)
            {
                string lk = label.Kind;
                ToggleButton item = Ux.ListItem(label.Title, $"pos-print-docs-doc-{lk}",
                    () => _m.SelectLabel(lk), _m.Ui.Kind == lk);
                item.HorizontalAlignment = HorizontalAlignment.Stretch;
                item.HorizontalContentAlignment = HorizontalAlignment.Left;
                item.MinHeight = 44;
                labelBox.Children.Add(item);
            }

            col.Children.Add(Ux.Group("pos-print-docs-group-label", labelBox, _m.LabelGroupTitle()));
        }

        // The reset button appears only when a non-empty query matches neither documents nor
        // labels. With no query and nothing to show, the plain ListEmpty text is used instead.
        if (visible.Count == 0 && labels.Count == 0 && searching)
        {
            // Пустой результат поиска — с кнопкой сброса запроса.
            StackPanel emptyBox = new();
            emptyBox.Children.Add(Ux.Muted(_w.SearchEmpty));
            // Resetting writes the model first and then the box. The box's TextChanged then finds
            // equal text and returns, so SetSearch is not called a second time.
            Button clear = Touch(Ux.Button(_w.SearchClear, "pos-print-docs-search-reset", () =>
            {
                _m.SetSearch("");
                search.Text = "";
            }, ButtonKind.Quiet, enabled: true));
            clear.HorizontalAlignment = HorizontalAlignment.Left;
            emptyBox.Children.Add(clear);
            col.Children.Add(Ux.Group(SearchEmptyId, emptyBox, _w.SearchEmpty));
        }
        else if (visible.Count == 0 && labels.Count == 0)
        {
            col.Children.Add(Ux.Muted(T.ListEmpty));
        }
    }

    private void RenderEditor()
    {
        PrintDocsUiState u = _m.Ui;
        // && binds tighter than ||. The placeholder therefore shows when nothing is selected, or
        // when the kind is neither a known document nor a selected label.
        if (u.Kind == null || Def(u.Kind) == null && !_m.LabelSelected)
        {
            _editor.Content = Ux.Muted(T.ListEmpty);
            return;
        }

        StackPanel panel = new();
        // From here on, def is null only for a selected label, and in that case the title and hint
        // come from the label methods.
        PrintDocDef? def = Def(u.Kind);
        TextBlock title = Ux.Title(def == null ? _m.LabelTitle(u.Kind) : _m.Title(def.Title));
        string hint = def == null ? _m.LabelHint(u.Kind) : _m.Title(def.Hint);
        // In compact mode, the back button and title share one wrap row and the hint moves into
        // the title's tooltip. Otherwise they stack, with the hint as muted text.
        WrapPanel? compactHead = _compact ? new WrapPanel() : null;
        // Trio shows the list beside the editor, so only the other layouts need a way back to it.
        if (_layout != PrintDocsLayout.Trio)
        {
            // Возврат к списку на пошаговой раскладке.
            Button back = Touch(Ux.Button(_w.BackToList, "pos-print-docs-back",
                () =>
                {
                    // Only asks the model for the list step. ArrangeColumns reads that state on
                    // the next Render.
                    _m.ShowList(true);
                },
                ButtonKind.Quiet, enabled: true));
            back.HorizontalAlignment = HorizontalAlignment.Left;
            if (compactHead != null)
            {
                compactHead.Children.Add(back);
            }
            else
            {
                panel.Children.Add(back);
            }
        }

        if (compactHead != null)
        {
            title.VerticalAlignment = VerticalAlignment.Center;
            title.Margin = new Thickness(0, 0, 0, 6);
            ToolTipSet(title, hint);
            compactHead.Children.Add(title);
            panel.Children.Add(compactHead);
        }
        else
        {
            panel.Children.Add(title);
            panel.Children.Add(Ux.Muted(hint));
        }

        // Documents that PrintedHere rejects still open for editing but carry a warning banner.
        // Labels skip this check because def is null for them.
        if (def != null && !DravaTra.App.Session.PosPrintDocsModel.PrintedHere(u.Kind))
        {
            panel.Children.Add(Ux.Banner(T.NotOnRegister, BannerTone.Warning));
        }

        IReadOnlyList<PrintDocLevel> levels = _m.Levels();
        // With one level or none there is nothing to choose, so the level row is left out.
        if (levels.Count > 1)
        {
            WrapPanel row = new();
            if (_compact)
            {
                TextBlock head = Ux.Caption(T.Level + "  ");
                head.VerticalAlignment = VerticalAlignment.Center;
                head.Margin = new Thickness(0, 0, 0, 6);
                row.Children.Add(head);
            }
            else
            {
                panel.Children.Add(Ux.Caption(T.Level));
            }

            foreach (PrintDocLevel level in levels)
            {
                (string chip, string test) = level switch
                {
                    // Имя заведения показывается словом рабочей области, не машинным id.
                    PrintDocLevel.Workspace => (_m.WorkspaceName is { Length: > 0 } name
                        ? T.ScopeWorkspace.Replace("{name}", name)
                        : T.LevelWorkspace, "pos-print-docs-level-workspace"),
                    PrintDocLevel.Station => (T.LevelDevice, "pos-print-docs-level-device"),
                    _ => (T.LevelPoint, "pos-print-docs-level-point"),
                };
                // Every level not matched above, not only Point, gets the point label and test id.
                // Each chip passes its own level to SetLevel and is active when it equals u.Level.
                row.Children.Add(Touch(Ux.Chip(chip, u.Level == level, test, () => _m.SetLevel(level))));
            }

            panel.Children.Add(Ux.Group("pos-print-docs-level", row, T.Level));
        }

        // The own-levels row is built for documents and labels alike, before the branch below
        // splits them.
        OwnLevelsRow(panel);
        // A label returns here. It has no quick area, no more toggle and no tabs, only its own
        // fields.
        if (def == null)
        {
            // Наклейка: свои поля вместо вкладок документа.
            LabelFields(panel);
            _editor.Content = Ux.Group("pos-print-docs-fields", panel, _m.LabelTitle(u.Kind));
            return;
        }

        // Главное сверху.
        StackPanel quick = new() { Margin = new Thickness(0, 8, 0, 0) };
        // The Main section heading is dropped in compact mode to save height. The group keeps the
        // same automation name either way.
        if (!_compact)
        {
            quick.Children.Add(Ux.Section(_w.Main));
        }

        QuickFields(quick, def);
        panel.Children.Add(Ux.Group("pos-print-docs-quick", quick, _w.Main));
        // The toggle's text and action both read u.MoreOpen as it was at render time. Its help
        // text exposes the state as "open" or "closed".
        Button moreToggle = Touch(Ux.Button(
            u.MoreOpen ? _w.MoreHide : _w.MoreShow,
            "pos-print-docs-more-toggle", () => _m.SetMoreOpen(!u.MoreOpen),
            ButtonKind.Tonal, enabled: true));
        moreToggle.HorizontalAlignment = HorizontalAlignment.Left;
        moreToggle.Margin = new Thickness(0, 12, 0, 6);
        AutomationProperties.SetHelpText(moreToggle, u.MoreOpen ? "open" : "closed");
        panel.Children.Add(moreToggle);
        if (u.MoreOpen)
        {
            WrapPanel tabs = new() { Margin = new Thickness(0, 4, 0, 6) };
            // There are four fixed tabs. Each chip calls SetTab with its own key and is active
            // when that key equals u.Tab.
            foreach ((string key, string name) in new[]
                     { ("look", T.TabLook), ("blocks", T.TabBlocks), ("printer", T.TabPrinter), ("auto", T.TabAuto) })
            {
                string t = key;
                tabs.Children.Add(Touch(Ux.Chip(name, u.Tab == key, $"pos-print-docs-tab-{key}",
                    () => _m.SetTab(t))));
            }

            panel.Children.Add(tabs);
            StackPanel shown = new();
            // Any Tab value other than the three named here, including null, shows the Look tab.
            switch (u.Tab)
            {
                case "blocks":
                    BlocksTab(shown, def);
                    break;
                case "printer":
                    PrinterTab(shown, def);
                    break;
                case "auto":
                    AutoTab(shown, def);
                    break;
                default:
                    LookTab(shown, def);
                    break;
            }

            // A tab can add nothing when the document has none of its fields, and the MoreEmpty
            // text then stands in.
            if (shown.Children.Count == 0)
            {
                shown.Children.Add(Ux.Muted(_w.MoreEmpty));
            }

            panel.Children.Add(shown);
        }

        _editor.Content = Ux.Group("pos-print-docs-fields", panel, _m.Title(def.Title));
    }

    /// <summary>
    /// Уровни, на которых у документа есть свои настройки, — каждый с кнопкой сброса.
    /// </summary>
    private void OwnLevelsRow(StackPanel col)
    {
        // Nothing is drawn when no level holds its own settings.
        IReadOnlyList<OwnLevel> own = _m.OwnLevels();
        if (own.Count == 0)
        {
            return;
        }

        WrapPanel row = new() { Margin = new Thickness(0, 6, 0, 0) };
        TextBlock head = Ux.Caption(_w.OwnLevels + "  ");
        head.VerticalAlignment = VerticalAlignment.Center;
        row.Children.Add(head);
        foreach (OwnLevel lv in own)
        {
            // Station entries read "here" for this station, or else the device word plus the id.
            // Every other level is named through the workspace template with lv.Name.
            TextBlock chip = Ux.Text(lv.Level == PrintDocLevel.Station
                ? lv.Here ? _w.OwnHere : T.LevelDevice + " " + lv.Id
                : T.ScopeWorkspace.Replace("{name}", lv.Name));
            chip.VerticalAlignment = VerticalAlignment.Center;
            chip.Margin = new Thickness(0, 0, 6, 6);
            row.Children.Add(chip);
            // Each reset passes its own OwnLevel to ResetOwnAsync without awaiting. The buttons
            // are disabled while the model is busy.
            row.Children.Add(Touch(Ux.Button("↺ " + T.Reset, $"pos-print-docs-own-reset-{lv.Key}",
                () => _ = _m.ResetOwnAsync(lv), ButtonKind.Quiet, enabled: !_m.Ui.Busy)));
        }

        col.Children.Add(Ux.Group("pos-print-docs-own-levels", row, _w.OwnLevels));
    }

    private void QuickFields(StackPanel col, PrintDocDef def)
    {
        // All quick fields read the effective settings. Without them, the quick area stays empty.
        PrintDocEffective? eff = _m.Effective();
        if (eff == null)
        {
            return;
        }

        // Every field below is gated by def.Has on its own key, so a document shows only the
        // fields its definition lists.
        if (def.Has("enabled"))
        {
            col.Children.Add(FieldHead(T.Enabled, "enabled"));
            // The chip sends the opposite of the enabled value captured at render time.
            col.Children.Add(Touch(Ux.Chip(T.Enabled, eff.Enabled, "pos-print-docs-enabled",
                () => _m.SetEnabled(!eff.Enabled))));
        }

        if (def.Has("font"))
        {
            col.Children.Add(FieldHead(T.FontSize, "font.size"));
            col.Children.Add(FontSizeStepper());
            col.Children.Add(Ux.Caption(_m.FontSizeHint).TestId("pos-print-docs-font-size-hint"));
        }

        if (def.Has("itemsSize"))
        {
            col.Children.Add(FieldHead(T.ItemsSize, "font.items"));
            // There are three fixed sizes. A stored value outside them leaves no option active.
            col.Children.Add(Choice("pos-print-docs-items-size", T.ItemsSize,
                (T.SizeNormal, eff.Font.Items == "normal", () => _m.SetItemsSize("normal")),
                (T.SizeLarge, eff.Font.Items == "large", () => _m.SetItemsSize("large")),
                (T.SizeXl, eff.Font.Items == "xl", () => _m.SetItemsSize("xl"))));
        }

        // Printer and sheet settings sit between the sizes and the texts, and each method decides
        // for itself whether to draw anything.
        PrinterField(col, def, eff);
        SheetFields(col);

        // Шапка и подвал; для кассовых документов и доставки — по каналу заказа.
        if (def.Has("header") || def.Has("footer"))
        {
            string channelTail;
            // The channel picker is offered only for the groups "pos" and "delivery", and null
            // means all channels.
            if (def.Group is "pos" or "delivery")
            {
                col.Children.Add(Ux.Caption(T.Channel));
                string? channel = _m.Ui.Channel;
                col.Children.Add(Choice("pos-print-docs-channel", T.Channel,
                    (T.ChannelAll, channel == null, () => _m.SetChannel(null)),
                    (T.ChannelHall, channel == "dine-in", () => _m.SetChannel("dine-in")),
                    (T.ChannelTakeaway, channel == "pickup", () => _m.SetChannel("pickup")),
                    (T.ChannelDelivery, channel == "delivery", () => _m.SetChannel("delivery")),
                    (T.ChannelAggregator, channel == "aggregator", () => _m.SetChannel("aggregator"))));
            }

            // The current channel prefixes the field paths. With "pickup", the header's source and
            // reset path becomes "byChannel.pickup.header"; with no channel it is plain "header".
            channelTail = _m.Ui.Channel is { } c ? "byChannel." + c + "." : "";
            if (def.Has("header"))
            {
                TextField(col, false, T.Header, T.HeaderHint, channelTail + "header", "pos-print-docs-header", eff);
            }

            if (def.Has("footer"))
            {
                TextField(col, true, T.Footer, T.FooterHint, channelTail + "footer", "pos-print-docs-footer", eff);
            }
        }

        if (def.Has("copies"))
        {
            col.Children.Add(FieldHead(T.Copies, "copies"));
            PrintDocsLimits limits = PosPrintDocCatalog.Current.Limits;
            WrapPanel copies = new();
            // There is one chip per integer from CopiesMin to CopiesMax inclusive, so limits 1 and
            // 3 give chips 1, 2 and 3. The value is copied to v because a for-loop variable is
            // shared by all iterations' lambdas.
            for (int value = limits.CopiesMin; value <= limits.CopiesMax; value++)
            {
                int v = value;
                copies.Children.Add(Touch(Ux.Chip(value.ToString(CultureInfo.InvariantCulture),
                    eff.Copies == value, $"pos-print-docs-copies-{value}", () => _m.SetCopies(v))));
            }

            col.Children.Add(Ux.Group("pos-print-docs-copies", copies, T.Copies));
        }

        if (def.Has("images"))
        {
            // The top image sits in the quick area with the upload button. The bottom image is in
            // the Look tab, without an upload button.
            ImageField(col, false, eff.Images.Top ?? "none", "pos-print-docs-image-top");
            Button upload = Ux.Button("⬆ " + T.ImageUpload, "pos-print-docs-image-upload", () => _ = UploadAsync(), ButtonKind.Tonal, enabled: true);
            upload.HorizontalAlignment = HorizontalAlignment.Left;
            col.Children.Add(Touch(upload));
        }

        // Auto triggers need both the key and at least one trigger id. Each chip asks SetAuto to
        // flip its id's membership as read from AutoOn at render time.
        if (def.Has("auto") && def.Auto.Count > 0)
        {
            col.Children.Add(FieldHead(T.AutoHint, "auto"));
            foreach (string triggerId in def.Auto)
            {
                string t = triggerId;
                bool autoOn = eff.AutoOn.Contains(triggerId);
                col.Children.Add(Touch(Ux.Chip(_m.EventTitle(triggerId), autoOn, $"pos-print-docs-auto-{triggerId}",
                    () => _m.SetAuto(t, !autoOn))));
            }
        }
    }

    /// <summary>
    /// Выбор бумаги (лента или лист) и, для листа, его размер, ориентация, поля, логотип, реквизиты и принтер.
    /// </summary>
    private void SheetFields(StackPanel col)
    {
        // Two gates apply. SheetChoiceShown decides whether paper can be chosen at all, and
        // SheetShown decides whether sheet details follow the tape/sheet choice.
        if (!_m.SheetChoiceShown)
        {
            return;
        }

        SheetHead(col, _m.SheetText("paper"), "paper");
        string paper = _m.PaperChoice;
        col.Children.Add(Choice("pos-print-docs-paper-choice", _m.SheetText("paper"),
            (_m.SheetText("paper.tape"), paper == "tape", () => _m.SetPaperChoice("tape")),
            (_m.SheetText("paper.sheet"), paper == "sheet", () => _m.SetPaperChoice("sheet"))));
        if (!_m.SheetShown)
        {
            return;
        }

        StackPanel box = new();
        SheetHead(box, _m.SheetText("size"), "sheet.size");
        // Values come from JSON nodes. A missing key or a non-value node leaves size null, so no
        // size option is active.
        string? size = (_m.SheetValue("size") as JsonValue)?.ToString();
        box.Children.Add(Choice("pos-print-docs-sheet-size", _m.SheetText("size"),
            SheetEnum("size").Select(v => (v, size == v, (Action)(() => _m.SetSheetField("size",
                v)))).ToArray()));
        SheetHead(box, _m.SheetText("orientation"), "sheet.orientation");
        // An absent orientation is shown as portrait.
        string orientation = (_m.SheetValue("orientation") as JsonValue)?.ToString()
            ?? "portrait";
        box.Children.Add(Choice("pos-print-docs-sheet-orientation", _m.SheetText("orientation"),
            SheetEnum("orientation").Select(v =>
                (_m.SheetText("orientation." + v), orientation == v,
                    (Action)(() => _m.SetSheetField("orientation", v)))).ToArray()));
        SheetHead(box, _m.SheetText("margins"), "sheet.margins");
        JsonObject? margins = _m.SheetValue("margins") as JsonObject;
        WrapPanel row = new();
        foreach (string side in new[] { "top", "right", "bottom", "left" })
        {
            string s = side;
            // A margin is shown when it is a JSON integer, or a number rounded to the nearest
            // integer, so 12.6 shows as 13. Anything else leaves the box empty.
            int? margin = (margins?[side] as JsonValue) is { } v
                    && (v.TryGetValue(out int n) || v.TryGetValue(out double d) && (n = (int)Math.Round(d)) == n)
                ? n
                : null;
            TextBox box2 = Number($"pos-print-docs-sheet-margin-{side}",
                _m.SheetText("margins") + " · " + side, margin, (int? x) => _m.SetSheetMargin(s, x));
            box2.Margin = new Thickness(0, 0, 8, 0);
            box2.MaxWidth = 90;
            row.Children.Add(box2);
        }

        box.Children.Add(row);
        // Logo and requisites read the draft, not the effective value. The default option stays
        // active unless this draft holds a boolean.
        foreach (string box3 in new[] { "logo", "requisites" })
        {
            string k = box3;
            SheetHead(box, _m.SheetText(box3), "sheet." + box3);
            box.Children.Add(TriState($"pos-print-docs-sheet-{box3}", _m.SheetText(box3),
                _m.SheetDraftValue(box3) is JsonValue bv && bv.TryGetValue(out bool b) ? b : (bool?)null,
                (bool? x) => _m.SetSheetField(k, x.HasValue ? JsonValue.Create(x.Value) : null)));
        }

        SheetHead(box, _m.SheetText("printer"), "sheet.printer");
        // The printer mode is the "mode" property of the printer node. Without it, the browser
        // option is shown as active.
        string mode = _m.SheetValue("printer")?["mode"] is JsonValue mv ? mv.ToString() : "browser";
        box.Children.Add(Choice("pos-print-docs-sheet-printer", _m.SheetText("printer"),
            new[] { "browser", "role", "ask" }.Select(v =>
                    (_m.SheetText("printer." + v), mode == v, (Action)(() => _m.SetSheetPrinter(v))))
                .ToArray()));
        col.Children.Add(Ux.Group("pos-print-docs-sheet", box, _m.SheetText("paper.sheet")));
    }

    /// <summary>
    /// Поля наклейки: размер, ориентация, размер текста, количество, вывод, копии и состав полей —
    /// у каждого указан источник значения.
    /// </summary>
    private void LabelFields(StackPanel col)
    {
        StackPanel box = new() { Margin = new Thickness(0, 8, 0, 0) };
        box.Children.Add(Ux.Section(_w.Main));
        LabelHead(box, _m.LabelWord("width") + " × " + _m.LabelWord("height"), "label.width");
        (double w, double h) = _m.LabelEffectiveSize();
        IReadOnlyList<(string Name, double Width, double Height)> sizes = _m.LabelSizes();
        // Custom means no preset matches both sides exactly. Presets 58×40 and 58×30 with an
        // effective 60×40 leave every chip inactive and add a caption reading 60×40.
        bool custom = !sizes.Any(s => s.Width == w && s.Height == h);
        // Preset names are shown with "x" turned into "×" and an mm suffix. Choosing one sends the
        // preset name, not its sizes.
        box.Children.Add(Choice("pos-print-docs-label-size", _m.LabelWord("width"), sizes.Select(s =>
            (s.Name.Replace("x", "×") + " mm", !custom && s.Width == w && s.Height == h,
                (Action)(() => _m.SetLabelSize(s.Name)))).ToArray()));
        if (custom) // нестандартный размер — показ, не выбор
        {
            box.Children.Add(Ux.Caption(_m.LabelWord("sizeCustom") + $": {w}×{h} mm").TestId("pos-print-docs-label-size-custom"));
        }

        foreach (string key in new[] { "orientation", "textSize", "count", "output" })
        {
            IReadOnlyList<string> values = _m.LabelEnum(key);
            // Keys with fewer than two allowed values are skipped, so a fixed setting takes no
            // space.
            if (values.Count < 2)
            {
                continue; // один вариант — выбирать не из чего
            }

            string cur = _m.LabelEffective(key);
            LabelHead(box, _m.LabelWord(key), "label." + key);
            box.Children.Add(Choice("pos-print-docs-label-" + key, _m.LabelWord(key),
                values.Select(v => (_m.LabelOptionWord(key, v), cur == v,
                    (Action)(() => _m.SetLabelEnum(key, v)))).ToArray()));
        }

        // When LabelWord returns the bare key "copies", there is no label word for it, and the
        // general copies text is used instead.
        LabelHead(box, _m.LabelWord("copies") == "copies" ? T.Copies : _m.LabelWord("copies"), "copies");
        int? copies = null;
        // Copies accept a JSON integer, or a number truncated by the cast, so 2.9 shows as 2.
        // Sheet margins, by contrast, are rounded.
        if (_m.LabelCommon("copies") is JsonValue cv)
        {
            if (cv.TryGetValue(out int cn))
            {
                copies = cn;
            }
            else if (cv.TryGetValue(out double cd))
            {
                copies = (int)cd;
            }
        }

        box.Children.Add(Number("pos-print-docs-label-copies", T.Copies, copies,
            (int? n) => _m.SetLabelCopies(n)));
        col.Children.Add(Ux.Group("pos-print-docs-quick", box, _w.Main));
        IReadOnlyList<string> content = _m.LabelContent();
        // Field chips appear only when the label has content fields. Each one sends the opposite
        // of the on state read at render time.
        if (content.Count > 0)
        {
            StackPanel fields = new() { Margin = new Thickness(0, 8, 0, 0) };
            LabelHead(fields, _m.LabelWord("fields"), "label.fields");
            WrapPanel chips = new();
            foreach (string field in content)
            {
                string key = field;
                bool on = _m.LabelFieldOn(field);
                chips.Children.Add(Touch(Ux.Chip(_m.LabelWord(field), on,
                    "pos-print-docs-label-field-" + field, () => _m.SetLabelField(key, !on))));
            }

            fields.Children.Add(chips);
            col.Children.Add(Ux.Group("pos-print-docs-label-fields", fields, _m.LabelWord("fields")));
        }
    }

    /// <summary>
    /// Builds the same row as SheetHead, but the source comes from LabelSource. Neither adds the
    /// reset button that FieldHead offers.
    /// </summary>
    private void LabelHead(StackPanel col, string label, string path)
    {
        WrapPanel row = new() { Margin = new Thickness(0, 8, 0, 2) };
        row.Children.Add(Ux.Section(label));
        TextBlock source = Ux.Caption("  · " + _m.SourceLabel(_m.LabelSource(path)))
            .TestId("pos-print-docs-source-" + path);
        source.VerticalAlignment = VerticalAlignment.Center;
        row.Children.Add(source);
        col.Children.Add(row);
    }

    /// <summary>Заголовок поля листа с пометкой источника значения.</summary>
    private void SheetHead(StackPanel col, string label, string path)
    {
        WrapPanel row = new() { Margin = new Thickness(0, 8, 0, 2) };
        row.Children.Add(Ux.Section(label));
        TextBlock source = Ux.Caption("  · " + _m.SourceLabel(_m.SheetSource(path)))
            .TestId("pos-print-docs-source-" + path);
        source.VerticalAlignment = VerticalAlignment.Center;
        row.Children.Add(source);
        col.Children.Add(row);
    }

    /// <summary>Трёхзначный выбор: по умолчанию / вкл / выкл.</summary>
    private UserControl TriState(string testId, string name, bool? value, Action<bool?> set)
    {
        // The options come in a fixed order: default, on, off. Null activates the default and
        // false activates off; the default option uses the _w.Today word.
        return Choice(testId, name,
            (_w.Today, !value.HasValue, () => set(null)),
            (_w.On, value == true, () => set(true)),
            (_w.Off, value != true && value.HasValue, () => set(false)));
    }

    /// <summary>Числовое поле: значение применяется при уходе фокуса и по Enter, пустое поле — сброс.</summary>
    private TextBox Number(string testId, string name, int? value, Action<int?> set)
    {
        TextBox box = Ux.Input(testId, name, value?.ToString(CultureInfo.InvariantCulture) ?? "", true);
        box.MaxWidth = 160;
        box.HorizontalAlignment = HorizontalAlignment.Left;
        box.MinHeight = 44;
        // shown holds the last committed text. Leaving focus and then pressing Enter, or the
        // reverse, therefore calls set at most once per change. Each render builds a new box, so
        // shown starts again from the model value.
        string shown = box.Text;
        void Commit()
        {
            if (box.Text == shown)
            {
                return;
            }

            // Text that does not parse as an invariant integer after trimming commits null, just
            // like an empty box. So "abc" and "" both send null, while " 12 " sends 12.
            shown = box.Text;
            set(int.TryParse(box.Text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int n) ? n : null);
        }

        // Commits happen on focus loss and on Enter; other keys only edit the text.
        box.LostKeyboardFocus += (_, _) => Commit();
        box.KeyDown += (_, e) =>
        {
            if (e.Key == Key.Enter)
            {
                Commit();
            }
        };
        return box;
    }

    /// <summary>Сенсорная высота и отступ элемента управления.</summary>
    private static T2 Touch<T2>(T2 element) where T2 : FrameworkElement
    {
        // The minimum height is raised to at least 44 but never lowered. The margin is always
        // overwritten with a 6-unit right and bottom gap, so any margin set earlier is lost.
        element.MinHeight = Math.Max(element.MinHeight, 44);
        element.Margin = new Thickness(0, 0, 6, 6);
        return element;
    }

    /// <summary>
    /// Заголовок поля с источником значения; если значение задано здесь — с кнопкой сброса.
    /// </summary>
    private UIElement FieldHead(string label, string path)
    {
        WrapPanel head = new() { Margin = new Thickness(0, 8, 0, 2) };
        head.Children.Add(Ux.Section(label));
        // The source badge is shown for every field. The reset button appears only when SetHere
        // reports a value set for this path.
        string source = _m.Source(path);
        TextBlock badge = Ux.Caption("  · " + _m.SourceLabel(source)).TestId("pos-print-docs-source-" + path);
        badge.VerticalAlignment = VerticalAlignment.Center;
        head.Children.Add(badge);
        if (_m.SetHere(path))
        {
            Button reset = Ux.Button("↺", "pos-print-docs-field-reset-" + path, () => _m.ResetField(path), ButtonKind.Quiet, enabled: true);
            reset.ToolTip = T.FieldReset;
            AutomationProperties.SetName(reset, T.FieldReset);
            reset.Margin = new Thickness(8, 0, 0, 0);
            reset.MinWidth = 44;
            head.Children.Add(reset);
        }

        return head;
    }

    /// <summary>
    /// Сегментный выбор; пунктам задаётся сенсорная высота.
    /// </summary>
    private UserControl Choice(string testId, string name, params IReadOnlyList<(string Text, bool Active, Action Act)> options)
    {
        // Touch is applied to each option only when the segmented control's content is a panel.
        // Otherwise the options keep their own sizes.
        UserControl choice = Ux.Segmented(testId, name, options);
        choice.Margin = new Thickness(0, 0, 0, 4);
        if (choice.Content is Panel choiceRow)
        {
            foreach (FrameworkElement option in choiceRow.Children.OfType<FrameworkElement>())
            {
                Touch(option);
            }
        }

        return choice;
    }

    /// <summary>
    /// Размер шрифта — кнопками − и + вокруг текущего значения.
    /// </summary>
    private UserControl FontSizeStepper()
    {
        Button Step(string glyph, string name, string testId, int delta)
        {
            // Each button is disabled when CanStepFontSize rejects its delta, so the ends of the
            // size range show as inactive buttons.
            Button b = Touch(Ux.Button(glyph, testId, () => _m.StepFontSize(delta),
                ButtonKind.Normal, enabled: _m.CanStepFontSize(delta)));
            b.ToolTip = name;
            AutomationProperties.SetName(b, name);
            b.MinWidth = 44;
            return b;
        }

        TextBlock value = Ux.Text(_m.FontSizeLabel, "Garvora.Text.Body", null, true).TestId("pos-print-docs-font-size-value");
        value.MinWidth = 140;
        value.TextAlignment = TextAlignment.Center;
        value.VerticalAlignment = VerticalAlignment.Center;
        value.Margin = new Thickness(0, 0, 6, 6);
        // Tag and help text carry the raw FontSizeValue while the visible text shows
        // FontSizeLabel, so automation can read the value apart from its wording.
        value.Tag = _m.FontSizeValue;
        AutomationProperties.SetHelpText(value, _m.FontSizeValue);
        StackPanel row = new() { Orientation = Orientation.Horizontal };
        row.Children.Add(Step("−", T.FontSizeLess, "pos-print-docs-font-size-less", -1));
        row.Children.Add(value);
        row.Children.Add(Step("+", T.FontSizeMore, "pos-print-docs-font-size-more", +1));
        // The wrapper itself is neither a tab stop nor focusable, so keyboard focus goes straight
        // to the − and + buttons.
        UserControl control = new()
        {
            Content = row,
            IsTabStop = false,
            Focusable = false,
            Margin = new Thickness(0, 0, 0, 4),
        };
        AutomationProperties.SetAutomationId(control, "pos-print-docs-font-size");
        AutomationProperties.SetName(control, T.FontSize);
        return control;
    }

    // Вкладка «Вид»: шрифт, поворот, размеры частей, языки, нижняя картинка, подача, разметка, коды, пресеты.
    private void LookTab(StackPanel col, PrintDocDef def)
    {
        PrintDocEffective? eff = _m.Effective();
        if (eff == null)
        {
            return;
        }

        // The font face choice shares the "font" key with the size stepper in the quick area.
        if (def.Has("font"))
        {
            col.Children.Add(FieldHead(T.FontFace, "font.face"));
            col.Children.Add(Choice("pos-print-docs-font-face", T.FontFace,
                (T.FontA, eff.Font.Face == "a", () => _m.SetFontFace("a")),
                (T.FontB, eff.Font.Face == "b", () => _m.SetFontFace("b"))));
        }

        if (def.Has("rotate"))
        {
            col.Children.Add(FieldHead(T.Rotate, "rotate"));
            // Rotation is a chip that is on only for exactly 90, and clicking it sends the
            // opposite of that state.
            col.Children.Add(Touch(Ux.Chip(T.Rotate, eff.Rotate == 90, "pos-print-docs-rotate",
                () => _m.SetRotate(!(eff.Rotate == 90)))));
            col.Children.Add(Ux.Caption(T.RotateHint));
        }

        if (def.Has("fontParts"))
        {
            StackPanel box = new();
            // Each font part gets "as text" (null) first, then one option per entry in
            // FontSizeSteps, so three steps give four options. SizeLabel supplies the words.
            foreach (string part in PrintDocFont.PartNames)
            {
                string p = part;
                box.Children.Add(FieldHead(_w.Part(part), $"font.parts.{part}"));
                string? cur = _m.FontPartValue(part);
                List<(string, bool, Action)> opts =
                [
                    (_w.PartAsText, cur == null, () => _m.SetFontPart(p, null)),
                ];
                foreach (string size in FontSizeSteps)
                {
                    string sz = size;
                    opts.Add((SizeLabel(size), cur == size, () => _m.SetFontPart(p, sz)));
                }

                box.Children.Add(Choice("pos-print-docs-font-part-" + part, _w.Part(part), opts.ToArray()));
            }

            col.Children.Add(Ux.Section(_w.FontParts));
            col.Children.Add(Ux.Group("pos-print-docs-font-parts", box, _w.FontParts));
        }

        if (def.Has("lang"))
        {
            col.Children.Add(FieldHead(T.LangPrimary, "lang.primary"));
            col.Children.Add(Choice("pos-print-docs-lang-primary", T.LangPrimary,
                (T.LangLocation, eff.Lang.Primary == "location", () => _m.SetLang(false, "location")),
                (T.LangUi, eff.Lang.Primary == "ui", () => _m.SetLang(false, "ui"))));
            col.Children.Add(FieldHead(T.LangSecond, "lang.second"));
            col.Children.Add(Choice("pos-print-docs-lang-second", T.LangSecond,
                (T.LangGuest, eff.Lang.Second == "guest", () => _m.SetLang(true, "guest")),
                (T.LangNone, eff.Lang.Second == "none", () => _m.SetLang(true, "none"))));
        }

        if (def.Has("images"))
        {
            ImageField(col, true, eff.Images.Bottom ?? "none", "pos-print-docs-image-bottom");
        }

        // feedTop is gated by HasV2 and read from V2Fields. feedBottom below is gated by def.Has
        // and read from the main settings.
        if (_m.HasV2("feedTop"))
        {
            col.Children.Add(FieldHead(_m.V2FieldTitle("feedTop"), "feedTop"));
            col.Children.Add(Number("pos-print-docs-feed-top", _m.V2FieldTitle("feedTop"), eff.V2Fields.FeedTop,
                (int? n) => _m.SetFeedTop(n)));
        }

        if (def.Has("feedBottom"))
        {
            col.Children.Add(FieldHead(_w.FeedBottom, "feedBottom"));
            col.Children.Add(Number(FeedBottomId, _w.FeedBottom, eff.FeedBottom,
                (int? n) => _m.SetFeedBottom(n)));
        }

        if (_m.HasV2("markup"))
        {
            col.Children.Add(FieldHead(_m.V2FieldTitle("markup"), "markup"));
            col.Children.Add(TriState("pos-print-docs-markup", _m.V2FieldTitle("markup"), eff.V2Fields.Markup,
                v => _m.SetMarkup(v)));
            // The caption lists these markup tags as plain text next to the choice.
            col.Children.Add(Ux.Caption("[c] [l] [r] [b] [2] [line]"));
        }

        if (_m.HasV2("codes"))
        {
            CodesField(col);
        }

        // Presets show only when the model offers any. The tooltip joins each preset's Fields with
        // commas.
        IReadOnlyList<Preset> presets = _m.Presets();
        if (presets.Count > 0)
        {
            WrapPanel row = new();
            foreach (Preset p in presets)
            {
                string id = p.Id;
                Button b = Touch(Ux.Button($"{_w.PresetApply}: {p.Title}", "pos-print-docs-preset-" + id,
                    () => _m.ApplyPreset(id), ButtonKind.Tonal, enabled: true));
                b.ToolTip = string.Join(", ", p.Fields);
                row.Children.Add(b);
            }

            col.Children.Add(Ux.Section(_w.Presets));
            col.Children.Add(Ux.Group("pos-print-docs-presets", row, _w.Presets));
        }
    }

    /// <summary>
    /// Only small, large and xl have their own words. Normal and any unknown size use the normal
    /// word.
    /// </summary>
    private string SizeLabel(string size) => size switch
    {
        "small" => T.SizeSmall,
        "large" => T.SizeLarge,
        "xl" => T.SizeXl,
        _ => T.SizeNormal,
    };

    /// <summary>
    /// Коды на документе: карточка на каждый код (тип, значение, подпись, место, размер, выравнивание)
    /// и кнопки пресетов для добавления, пока не достигнут предел.
    /// </summary>
    private void CodesField(StackPanel col)
    {
        col.Children.Add(FieldHead(_m.V2FieldTitle("codes"), "codes"));
        StackPanel cards = new();
        IReadOnlyList<PrintCode> codes = _m.Codes();
        PrintDocsV2Catalog v2 = PosPrintDocCatalog.Current.V2;
        // Each card is bound to its position. Edits go through EditCode with that index and a
        // record copy that changes one property.
        for (int i = 0; i < codes.Count; i++)
        {
            int index = i;
            PrintCode code = codes[i];
            StackPanel card = new() { Margin = new Thickness(0, 4, 0, 8) };
            List<(string, bool, Action)> kinds = v2.CodeKind.Select(k => (_m.CodeKindTitle(k),
                code.Kind == k, (Action)(() => _m.EditCode(index, x => x with { Kind = k })))).ToList();
            card.Children.Add(Choice($"pos-print-docs-code-kind-{index}", _m.V2FieldTitle("codes"), kinds.ToArray()));
            // Value and caption are capped at the catalog lengths. They are committed only on
            // focus loss, not on each key or on Enter.
            TextBox value = Ux.Input($"pos-print-docs-code-value-{index}", _w.CodeValue, code.Value,
                maxLength: v2.CodeValueChars);
            value.MinHeight = 44;
            // shownValue tracks the last committed text, so focus loss without a change does not
            // call EditCode.
            string shownValue = code.Value;
            value.LostKeyboardFocus += (_, _) =>
            {
                if (value.Text == shownValue)
                {
                    return;
                }

                shownValue = value.Text;
                _m.EditCode(index, x => x with { Value = value.Text });
            };
            card.Children.Add(value);
            // Lists every variable from CodeVars as "{name} — description", joined by commas.
            card.Children.Add(Ux.Caption(_w.CodeVars + " "
                                         + string.Join(", ", _m.CodeVars().Select(v => "{" + v.Item1 + "} — " + v.Item2))));
            card.Children.Add(Choice($"pos-print-docs-code-place-{index}", _w.CodeValue,
                new[] { "top", "bottom" }.Select(place => (_m.V2EnumText("codePlace." + place),
                    code.Place == place, (Action)(() => _m.EditCode(index, x => x with { Place = place })))).ToArray()));
            TextBox caption = Ux.Input($"pos-print-docs-code-caption-{index}", _w.CodeCaption,
                code.Caption ?? "", maxLength: v2.CodeCaptionChars);
            caption.MinHeight = 44;
            string shownCaption = code.Caption ?? "";
            caption.LostKeyboardFocus += (_, _) =>
            {
                if (caption.Text == shownCaption)
                {
                    return;
                }

                shownCaption = caption.Text;
                _m.EditCode(index, x => x with { Caption = caption.Text });
            };
            card.Children.Add(caption);
            // A null size is shown as "m" and a null alignment as "center", so one option is
            // always active before the code sets them.
            card.Children.Add(Choice($"pos-print-docs-code-size-{index}", _w.CodeValue,
                v2.CodeSize.Select(sz => (_m.V2EnumText("codeSize." + sz), (code.Size ?? "m") == sz,
                    (Action)(() => _m.EditCode(index, x => x with { Size = sz })))).ToArray()));
            card.Children.Add(Choice($"pos-print-docs-code-align-{index}", _w.CodeValue,
                v2.Align.Select(al => (_m.V2EnumText("align." + al), (code.Align ?? "center") == al,
                    (Action)(() => _m.EditCode(index, x => x with { Align = al })))).ToArray()));
            // A non-null reason from CodeError becomes an error banner inside the card. The footer
            // keeps Save disabled while HasCodeErrors is true.
            string? err = CodeError(code);
            if (err != null)
            {
                card.Children.Add(Ux.Banner(_w.CodeError.Replace("{reason}", err), BannerTone.Error,
                    $"pos-print-docs-code-error-{index}"));
            }

            Button remove = Touch(Ux.Button("✕ " + _w.CodeRemove, $"pos-print-docs-code-remove-{index}",
                () => _m.RemoveCode(index), ButtonKind.Quiet, enabled: true));
            remove.HorizontalAlignment = HorizontalAlignment.Left;
            card.Children.Add(remove);
            cards.Children.Add(Ux.Group($"pos-print-docs-code-{index}", card, _m.CodeKindTitle(code.Kind)));
        }

        // The add buttons disappear once the count reaches CodesMax. Each preset button passes its
        // own id to AddCode.
        if (codes.Count < v2.CodesMax)
        {
            WrapPanel chips = new();
            chips.Children.Add(Ux.Caption(_w.CodeAdd + "  "));
            foreach ((string id, string word) in _m.CodePresets())
            {
                string presetId = id;
                chips.Children.Add(Touch(Ux.Button(word, "pos-print-docs-code-add-" + presetId,
                    () => _m.AddCode(presetId), ButtonKind.Tonal, enabled: true)));
            }

            cards.Children.Add(Ux.Group("pos-print-docs-code-add", chips, _w.CodeAdd));
        }

        col.Children.Add(Ux.Group("pos-print-docs-codes", cards, _m.V2FieldTitle("codes")));
    }

    /// <summary>Текстовое поле шаблона с подсказкой; без черновика показывает действующий текст канала.</summary>
    private void TextField(StackPanel col, bool footer, string label, string hint, string path, string testId,
        PrintDocEffective eff)
    {
        col.Children.Add(FieldHead(label, path));
        (IReadOnlyList<string> primary, IReadOnlyList<string> secondary) = PosPrintDocResolver.Texts(eff, _m.Ui.Channel);
        // A draft for this field wins. Without one, the box shows the effective lines for the
        // current channel joined by newlines: primary for the header and secondary for the footer.
        string? draft = _m.DraftText(footer);
        string text = draft ?? string.Join("\n", footer ? secondary : primary);
        TextBox box = Ux.Input(testId, label, text);
        box.AcceptsReturn = true;
        box.TextWrapping = TextWrapping.Wrap;
        box.MinHeight = 72;
        // Length is capped at the catalog's TextChars limit.
        box.MaxLength = PosPrintDocCatalog.Current.Limits.TextChars;
        box.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        // Every keystroke writes the model under _quiet. Only the preview and footer then redraw,
        // and this box keeps its focus and caret.
        box.TextChanged += (_, _) =>
        {
            _quiet = true;
            try { _m.SetText(footer, box.Text); } finally { _quiet = false; }
        };
        col.Children.Add(box);
        col.Children.Add(Ux.Caption(hint));
    }

    /// <summary>Выбор картинки из каталога: нет, логотип (только сверху) или загруженная.</summary>
    private void ImageField(StackPanel col, bool bottom, string current, string testId)
    {
        // The field path decides which source badge and reset button the head shows.
        string field = bottom ? "images.bottom" : "images.top";
        col.Children.Add(FieldHead(bottom ? T.ImageBottom : T.ImageTop, field));
        // The options are: none; the logo, only for the top image and only when HasLogo; then
        // every catalog image.
        List<(string, bool, Action)> options = new() { (T.ImageNone, current == "none", () => _m.SetImage(bottom, "none")) };
        if (!bottom && _m.HasLogo)
        {
            options.Add((T.ImageLogo, current == "logo", () => _m.SetImage(false, "logo")));
        }

        foreach ((string id, string name) in _m.Images())
        {
            string id2 = id;
            options.Add((name, current == id, () => _m.SetImage(bottom, id2)));
        }

        col.Children.Add(Choice(testId, bottom ? T.ImageBottom : T.ImageTop, options.ToArray()));
        // Remove shows only for a catalog image, because "none" and "logo" have nothing to remove.
        if (current is not ("none" or "logo"))
        {
            Button remove = Touch(Ux.Button("✕ " + T.ImageRemove, bottom ? "pos-print-docs-image-remove" : "pos-print-docs-image-remove-top",
                () => _m.SetImage(bottom, "none"), ButtonKind.Quiet, enabled: true));
            remove.HorizontalAlignment = HorizontalAlignment.Left;
            col.Children.Add(Touch(remove));
        }
    }

    /// <summary>Загрузка картинки: выбранный файл переводится в оттенки серого и отправляется в каталог.</summary>
    private async Task UploadAsync()
    {
        // The filter offers common image files plus a catch-all pattern.
        OpenFileDialog pick = new()
        {
            Filter = "PNG, JPEG, BMP, GIF|*.png;*.jpg;*.jpeg;*.bmp;*.gif|*.*|*.*",
        };
        // A cancelled or closed dialog returns without any message.
        if (pick.ShowDialog(System.Windows.Window.GetWindow(this)) != true)
        {
            return;
        }

        // Декодер бросает любое из: IO/NotSupported/ArgumentException (неизвестный тип),
        // FileFormatException (битый файл), UnauthorizedAccessException (нет доступа к пути).
        (int, int, byte[])? gray;
        try
        {
            // Decoding runs synchronously on the UI thread. Any listed exception ends in the same
            // failure flash as a zero-sized image.
            gray = Gray(pick.FileName);
        }
        catch (Exception ex) when (ex is System.IO.IOException or NotSupportedException or ArgumentException
                                       or System.IO.FileFormatException or UnauthorizedAccessException)
        {
            gray = null;
        }

        if (gray is not { } g)
        {
            _shell.Session.ShowFlash(T.ImageFailed);
            return;
        }

        string? cur = _m.Effective()?.Images.Top;
        // Replace is set whenever the top image is anything but "none", including "logo".
        bool replace = cur is not null and not "none";
        // Width, height and one gray byte per pixel are sent along with the bare file name.
        await _m.PutImageAsync(g.Item1, g.Item2, g.Item3, Path.GetFileName(pick.FileName), replace);
    }

    /// <summary>Картинка в оттенках серого; большие уменьшаются до 2048 точек по длинной стороне.</summary>
    internal static (int W, int H, byte[] Pixels)? Gray(string file)
    {
        BitmapSource source;
        using (FileStream read = File.OpenRead(file))
        {
            // OnLoad decodes the whole image before the stream closes at the end of the using
            // block. Only the first frame is kept, so an animated GIF yields its first frame.
            source = BitmapDecoder.Create(read, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad).Frames[0];
        }

        // The longer side is scaled to 2048 with proportions kept, so 4096×1024 gives k = 0.5 and
        // 2048×512. Images within 2048 on both sides keep their size.
        if (source.PixelWidth > 2048 || source.PixelHeight > 2048)
        {
            double k = 2048.0 / Math.Max(source.PixelWidth, source.PixelHeight);
            source = new TransformedBitmap(source, new ScaleTransform(k, k));
        }

        // Converting to Bgra32 fixes the byte order to blue, green, red, alpha for the loop below,
        // whatever the source format.
        FormatConvertedBitmap bitmap = new(source, PixelFormats.Bgra32, null, 0);
        int w = bitmap.PixelWidth;
        int h = bitmap.PixelHeight;
        // A zero-sized result returns null, which UploadAsync reports as a failure.
        if (w <= 0 || h <= 0)
        {
            return null;
        }

        byte[] bgra = new byte[w * h * 4];
        bitmap.CopyPixels(bgra, w * 4, 0);
        byte[] gray = new byte[w * h];
        for (int i = 0; i < w * h; i++)
        {
            // прозрачные точки сводятся к белому фону
            double b = bgra[i * 4], g = bgra[i * 4 + 1], r = bgra[i * 4 + 2], a = bgra[i * 4 + 3] / 255.0;
            double lum = 0.299 * r + 0.587 * g + 0.114 * b;
            // Blends with white by alpha. Opaque pixels keep their luma, a fully transparent pixel
            // becomes 255, and black at alpha 128 (a ≈ 0.502) gives 127.
            gray[i] = (byte)Math.Clamp(Math.Round(lum * a + 255 * (1 - a)), 0, 255);
        }

        return (w, h, gray);
    }

    // Вкладка «Блоки»: блоки документа, дополнительные блоки по частям и кухонный бланк.
    private void BlocksTab(StackPanel col, PrintDocDef def)
    {
        PrintDocEffective? eff = _m.Effective();
        if (eff == null)
        {
            return;
        }

        // Blocks from the document definition are on/off chips, each sending the opposite of the
        // value read at render time.
        if (def.Has("blocks"))
        {
            foreach (PrintDocBlockDef block in def.Blocks)
            {
                string id = block.Id;
                col.Children.Add(FieldHead(_m.Title(block.Title), "blocks." + id));
                bool on = eff.Block(id);
                col.Children.Add(Touch(Ux.Chip(_m.Title(block.Title), on, "pos-print-docs-block-" + id,
                    () => _m.SetBlock(id, !on))));
            }
        }

        // Дополнительные блоки, сгруппированные по частям документа.
        foreach (IGrouping<string, PrintDocV2BlockDef> group in _m.V2Blocks().GroupBy(b => _m.V2BlockInfo(b.Id).Item2))
        {
            // Blocks are grouped by the second item of V2BlockInfo, the part name, in order of
            // first appearance, since GroupBy keeps source order. Each group gets a section under
            // the part's word.
            StackPanel box = new();
            box.Children.Add(Ux.Section(_w.Part(group.Key)));
            foreach (PrintDocV2BlockDef block in group)
            {
                string id = block.Id;
                string lbl = _m.V2BlockInfo(id).Item1;
                box.Children.Add(FieldHead(lbl, "blocks." + id));
                bool? cur = _m.V2BlockValue(id);
                // A block without a default gets a three-way choice, so "not set" stays distinct.
                // With a default, the chip shows null as off and a click stores the opposite.
                if (block.Default == null)
                {
                    // Без значения по умолчанию — трёхзначный выбор.
                    box.Children.Add(TriState("pos-print-docs-block-" + id, lbl, cur, v => _m.SetV2Block(id, v)));
                }
                else
                {
                    box.Children.Add(Touch(Ux.Chip(lbl, cur ?? false, "pos-print-docs-block-" + id,
                        () => _m.SetV2Block(id, !(cur ?? false)))));
                }
            }

            col.Children.Add(Ux.Group("pos-print-docs-v2-blocks-" + group.Key, box, _w.Part(group.Key)));
        }

        // Кухонный бланк: сортировка, разбивка, изменения, модификаторы и флажки.
        if (_m.HasV2("kitchen"))
        {
            KitchenField(col);
        }
    }

    /// <summary>Настройки кухонного бланка.</summary>
    private void KitchenField(StackPanel col)
    {
        // Kitchen settings are read once. Each row hands SetKitchen a function that builds a
        // changed copy with a record "with".
        PrintDocKitchen kk = _m.KitchenValue;
        PrintDocsV2Catalog v2 = PosPrintDocCatalog.Current.V2;
        StackPanel g = new();
        g.Children.Add(Ux.Section(_m.V2FieldTitle("kitchen")));
        // choiceRow adds the field head to g itself and returns the choice for the caller to add.
        // This keeps each head directly above its choice.
        UserControl choiceRow(string field, string refWord, IReadOnlyList<string> values, string? cur,
            Func<PrintDocKitchen, string, PrintDocKitchen> set, string prefix)
        {
            g.Children.Add(FieldHead(refWord, "kitchen." + field));
            return Choice("pos-print-docs-kitchen-" + field, refWord, values.Select(v
                    => (_m.V2EnumText(prefix + "." + v), cur == v,
                        (Action)(() => _m.SetKitchen(x => set(x, v))))).ToArray());
        }

        g.Children.Add(choiceRow("sort", _w.KitchenSort, v2.KitchenSort, kk.Sort,
            (x, v) => x with { Sort = v }, "kitchenSort"));
        g.Children.Add(choiceRow("split", _w.KitchenSplit, v2.KitchenSplit, kk.Split,
            (x, v) => x with { Split = v }, "kitchenSplit"));
        g.Children.Add(choiceRow("changes", _w.KitchenChanges, v2.KitchenChanges, kk.Changes,
            (x, v) => x with { Changes = v }, "kitchenChanges"));
        g.Children.Add(choiceRow("modifiers", _w.KitchenModifiers, v2.KitchenModifiers,
            kk.Modifiers, (x, v) => x with { Modifiers = v }, "kitchenModifiers"));
        // Toggles show null as off and always store a definite true or false when clicked.
        void toggleRow(string field, string tid, bool? cur, Func<PrintDocKitchen, bool, PrintDocKitchen> set)
        {
            string title = _m.V2EnumText("kitchen." + field);
            g.Children.Add(FieldHead(title, "kitchen." + field));
            g.Children.Add(Touch(Ux.Chip(title, cur ?? false, "pos-print-docs-kitchen-" + tid,
                () => _m.SetKitchen(x => set(x, !(cur ?? false))))));
        }

        toggleRow("mergeSame", "merge-same", kk.MergeSame, (x, v) => x with { MergeSame = v });
        toggleRow("cutByCourse", "cut-by-course", kk.CutByCourse, (x, v) => x with { CutByCourse = v });
        toggleRow("count", "count", kk.Count, (x, v) => x with { Count = v });
        col.Children.Add(Ux.Group("pos-print-docs-kitchen", g, _m.V2FieldTitle("kitchen")));
    }

    /// <summary>Выбор принтера документа: по роли, спросить, группа, устройство точки или фискальный
    /// регистратор. Документы, которые печатает станция, выбора не имеют.</summary>
    private void PrinterField(StackPanel col, PrintDocDef def, PrintDocEffective eff)
    {
        col.Children.Add(FieldHead(T.Printer, "printer"));
        // Station-routed documents and documents without a printer key get only a note, with no
        // options.
        if (def.Routing == "station" || !def.Has("printer"))
        {
            col.Children.Add(Ux.Group("pos-print-docs-printer", Ux.Muted(T.PrinterByStation), T.Printer));
            return;
        }

        PrintDocPrinter p = eff.Printer;
        // Каждый возможный приёмник — отдельной строкой.
        WrapPanel options = new();
        // Every destination is a chip in one wrap panel, and its test id ends in the given tail.
        void Option(string label, string tail, bool sel, PrintDocPrinter value) =>
            options.Children.Add(Touch(Ux.Chip(label, sel, "pos-print-docs-printer-option-" + tail,
                () => _m.SetPrinter(value))));
        // Role and ask come first. "ask" is built with only its mode set.
        Option(T.PrinterRole, "role", p.Mode == "role", PrintDocPrinter.Role);
        Option(T.PrinterAsk, "ask", p.Mode == "ask", new PrintDocPrinter("ask", null, null, null, null));
        string location = DravaTra.App.Session.PosPrintDocsModels.LocationOf(_shell.Session);
        // Groups are read for the session's location, and a null result is treated as no groups.
        foreach (PrinterGroup group in PosBillPrinters.Groups(_shell.Session, location) ?? [])
        {
            Option(T.PrinterGroup.Replace("{name}", group.Name), "group-" + group.Id,
                p.Mode == "group" && p.GroupId == group.Id, new PrintDocPrinter("group", null, null, group.Id, group.Name));
        }

        // Devices come from the loaded list; nothing is listed until LoadPrinters has returned.
        foreach (LocationPrinter printer in _printers ?? [])
        {
            Option(PosBillPrinters.Label(printer.Target, _printers, "offline"), printer.DeviceId,
                p.Mode == "device" && p.DeviceId == printer.DeviceId,
                new PrintDocPrinter("device", printer.DeviceId, printer.BridgeId, null, printer.Name));
        }

        // A chosen device that is missing from the current list is still shown, active, labelled
        // by its saved name or its id. This also applies while the list has not been requested.
        if (p.Mode == "device" && p.DeviceId != null
                           && (_printers == null || !_printers.Any(x => x.DeviceId == p.DeviceId)))
        {
            Option(p.Name ?? p.DeviceId, p.DeviceId, true, p); // устройство не в списке прямо сейчас
        }

        FiscalPrintTexts texts = _m.FiscalTexts;
        // Fiscal options appear only when FiscalAllowed. The plain fiscal chip is active when the
        // mode is fiscal and no device is fixed.
        if (_m.FiscalAllowed())
        {
            options.Children.Add(Touch(Ux.Chip(texts.Option, p.Mode == "fiscal" && p.DeviceId == null, "pos-print-docs-printer-fiscal", () => _m.SetPrinter(FiscalHere))));
            // Individual fiscal devices are listed only when more than one is known, and offline
            // ones get an " · offline" suffix.
            if (_m.Kkts is { Count: > 1 } kkts)
            {
                foreach (FiscalKkt kk in kkts)
                {
                    options.Children.Add(Touch(Ux.Chip(texts.Device(kk.Offline ? kk.Name + " · offline" : kk.Name),
                        p.Mode == "fiscal" && p.DeviceId == kk.DeviceId,
                        "pos-print-docs-printer-fiscal-" + kk.DeviceId, () => _m.SetPrinter(FiscalOf(kk)))));
                }
            }

            // With one or no known fiscal device, a saved fiscal device is still shown as active,
            // so the current choice stays visible.
            if (p.Mode == "fiscal" && p.DeviceId is { } fdev
                && (_m.Kkts == null || _m.Kkts.Count <= 1))
            {
                options.Children.Add(Touch(Ux.Chip(texts.Device(p.Name ?? fdev), true, "pos-print-docs-printer-fiscal-" + fdev,
                    () => _m.SetPrinter(p))));
            }

            // The fiscal device list is requested when not yet loaded. RenderPreview makes the
            // same null check.
            if (_m.Kkts == null)
            {
                _ = _m.LoadKktsAsync(_shell.Session.Life);
            }
        }

        col.Children.Add(Ux.Group("pos-print-docs-printer", options, T.Printer));
        // The first render that reaches this point starts the printer load. The empty list set
        // inside LoadPrinters stops a second start.
        if (_printers == null)
        {
            LoadPrinters();
        }

        // The fiscal notes, plus any warning, show only while a fiscal destination is selected.
        if (_m.FiscalSelected() != null)
        {
            col.Children.Add(Ux.Caption(texts.Hint).TestId("pos-print-docs-printer-fiscal-note"));
            if (_m.FiscalWarning() is { } warning)
            {
                col.Children.Add(Ux.Caption("⚠ " + warning).TestId("pos-print-docs-printer-fiscal-warning"));
            }

            col.Children.Add(Ux.Caption(texts.OldPos).TestId("pos-print-docs-printer-fiscal-old"));
        }
    }

    /// <summary>Вкладка «Принтер»: запасной принтер, сигнал, денежный ящик, отрез и ширина бумаги.</summary>
    private void PrinterTab(StackPanel col, PrintDocDef def)
    {
        PrintDocEffective? eff = _m.Effective();
        if (eff == null)
        {
            return;
        }

        // All fields in this tab read V2Fields of the effective settings.
        PrintDocV2Settings v2 = eff.V2Fields;
        if (_m.HasV2("fallback"))
        {
            col.Children.Add(FieldHead(_m.V2FieldTitle("fallback"), "fallback"));
            WrapPanel row = new();
            // "None" clears the fallback, and each known printer is offered under its label.
            row.Children.Add(Touch(Ux.Chip(_w.FallbackNone, v2.Fallback == null, "pos-print-docs-fallback-none",
                () => _m.SetFallback(null))));
            foreach (LocationPrinter printer in _printers ?? [])
            {
                row.Children.Add(Touch(Ux.Chip(PosBillPrinters.Label(printer.Target, _printers, "offline"),
                    v2.Fallback?.DeviceId == printer.DeviceId, "pos-print-docs-fallback-" + printer.DeviceId,
                    () => _m.SetFallback(new PrintDocFallback(printer.DeviceId, printer.BridgeId, printer.Name)))));
            }

            // A saved fallback that is missing from the list is still shown as active.
            if (v2.Fallback is { } fb && (_printers == null || !_printers.Any(x => x.DeviceId == fb.DeviceId)))
            {
                row.Children.Add(Touch(Ux.Chip(fb.Name ?? fb.DeviceId, true, "pos-print-docs-fallback-" + fb.DeviceId,
                    () => _m.SetFallback(fb))));
            }

            col.Children.Add(Ux.Group("pos-print-docs-fallback", row, _m.V2FieldTitle("fallback")));
            // The fallback row starts the printer load itself when the main printer field has not
            // done so.
            if (_printers == null)
            {
                LoadPrinters();
            }
        }

        if (_m.HasV2("beep"))
        {
            col.Children.Add(FieldHead(_m.V2FieldTitle("beep"), "beep"));
            col.Children.Add(TriState("pos-print-docs-beep", _m.V2FieldTitle("beep"), v2.Beep, v => _m.SetBeep(v)));
        }

        // Денежный ящик — тот же трёхзначный выбор, что у сигнала.
        if (_m.HasV2("drawer"))
        {
            col.Children.Add(FieldHead(_m.V2FieldTitle("drawer"), "drawer"));
            col.Children.Add(TriState("pos-print-docs-drawer", _m.V2FieldTitle("drawer"), v2.Drawer,
                v => _m.SetDrawer(v)));
        }

        if (_m.HasV2("cut"))
        {
            col.Children.Add(FieldHead(_m.V2FieldTitle("cut"), "cut"));
            // The first option is the default (null), followed by every cut value in the catalog.
            List<(string, bool, Action)> cutOptions = [(_w.Today, v2.Cut == null, () => _m.SetCut(null))];
            foreach (string cut in PosPrintDocCatalog.Current.V2.Cut)
            {
                cutOptions.Add((_m.V2EnumText("cut." + cut), v2.Cut == cut, () => _m.SetCut(cut)));
            }

            col.Children.Add(Choice("pos-print-docs-cut", _m.V2FieldTitle("cut"), cutOptions));
        }

        // Ширина бумаги — на уровне станции.
        if (_m.Levels().Contains(PrintDocLevel.Station))
        {
            // Paper width is offered only when Station is among the available levels. It reads and
            // writes PaperDraft, with auto as null and 58 or 80 as fixed widths.
            col.Children.Add(Ux.Section(T.PaperWidth));
            col.Children.Add(Choice("pos-print-docs-paper-width",
                T.PaperWidth,
                (T.PaperAuto, _m.Ui.PaperDraft?.Width == null, () => _m.SetPaper(null)),
                (T.PreviewWidth.Replace("{n}", "58"), _m.Ui.PaperDraft?.Width == 58, () => _m.SetPaper(new PrintDocsPaper(58, null))),
                (T.PreviewWidth.Replace("{n}", "80"), _m.Ui.PaperDraft?.Width == 80, () => _m.SetPaper(new PrintDocsPaper(80, null)))));
            col.Children.Add(Ux.Caption(T.PaperHint));
        }
    }

    private void LoadPrinters()
    {
        // Пустой список держится, пока ответ не пришёл; повторной загрузки он не вызывает.
        _printers = [];
        // Session and location are read on the UI thread before the background task starts.
        PosSession session = _shell.Session;
        string? location = DravaTra.App.Session.PosPrintDocsModels.LocationOf(session);
        // The listing runs on the thread pool with the session lifetime as its token. Cancellation
        // ends quietly and leaves the empty list in place.
        _ = Task.Run(async () =>
        {
            IReadOnlyList<LocationPrinter> got;
            try
            {
                got = await PosBillPrinters.ListAsync(session, location, session.Life);
            }
            catch (OperationCanceledException)
            {
                return;
            }

            // The result is stored on the dispatcher, and only the editor is redrawn, since only
            // printer options depend on it.
            await Dispatcher.BeginInvoke(() =>
            {
                _printers = got;
                RenderEditor();
            });
        });
    }

    private void AutoTab(StackPanel col, PrintDocDef def)
    {
        PrintDocEffective? eff = _m.Effective();
        if (eff == null)
        {
            return;
        }

        if (_m.HasV2("autoWhen"))
        {
            // Автопечать по каналу заказа и способу оплаты.
            PrintDocAutoWhen w = _m.AutoWhenValue;
            // Channels come from the catalog's enums and pay methods from its V2 lists. A chip is
            // on when the saved list contains it, and a null list means none is on.
            StackPanel box = new();
            box.Children.Add(FieldHead(_m.V2FieldTitle("autoWhen"), "autoWhen"));
            box.Children.Add(Ux.Caption(_m.V2EnumText("autoWhen.channels")));
            WrapPanel channels = new();
            foreach (string ch in PosPrintDocCatalog.Current.Enums.Channels)
            {
                string c = ch;
                bool on = w.Channels?.Contains(ch) == true;
                // ToggleAutoWhen receives false for a channel or true for a pay method, then the
                // value and the new on state.
                channels.Children.Add(Touch(Ux.Chip(ChannelLabel(ch), on, "pos-print-docs-auto-when-channel-" + ch,
                    () => _m.ToggleAutoWhen(false, c, !on))));
            }

            box.Children.Add(channels);
            box.Children.Add(Ux.Caption(_m.V2EnumText("autoWhen.payMethods")));
            WrapPanel pays = new();
            foreach (string p in PosPrintDocCatalog.Current.V2.PayMethods)
            {
                string pp = p;
                bool on = w.PayMethods?.Contains(p) == true;
                pays.Children.Add(Touch(Ux.Chip(_m.V2EnumText("payMethod." + p), on, "pos-print-docs-auto-when-pay-" + p,
                    () => _m.ToggleAutoWhen(true, pp, !on))));
            }

            box.Children.Add(pays);
            // Skip-if-digital and ask switch between true and null; they never store false.
            box.Children.Add(Touch(Ux.Chip(_m.V2EnumText("autoWhen.skipIfDigital"), w.SkipIfDigital == true,
                "pos-print-docs-auto-when-skip-digital",
                () => _m.SetAutoSkipDigital(w.SkipIfDigital == true ? null : true))));
            box.Children.Add(Touch(Ux.Chip(_m.V2EnumText("autoWhen.ask"), w.Ask == true,
                "pos-print-docs-auto-when-ask", () => _m.SetAutoAsk(w.Ask == true ? null : true))));
            col.Children.Add(Ux.Group("pos-print-docs-auto-when", box, _m.V2FieldTitle("autoWhen")));
        }

        if (_m.HasV2("prepLead"))
        {
            col.Children.Add(FieldHead(_m.V2FieldTitle("prepLead"), "prepLead"));
            // Prep lead uses the numeric box, so clearing it sends null.
            col.Children.Add(Number("pos-print-docs-prep-lead", _m.V2FieldTitle("prepLead"), eff.V2Fields.PrepLead,
                (int? n) => _m.SetPrepLead(n)));
        }
    }

    /// <summary>
    /// Known channels get their words, and any other id is shown as it is.
    /// </summary>
    private string ChannelLabel(string channel) => channel switch
    {
        "dine-in" => T.ChannelHall,
        "pickup" => T.ChannelTakeaway,
        "delivery" => T.ChannelDelivery,
        "aggregator" => T.ChannelAggregator,
        _ => channel,
    };

    /// <summary>Превью документа: лист, наклейка или лента; для фискального принтера — пояснение
    /// вместо выбора ширины ленты.</summary>
    private void RenderPreview()
    {
        // The preview column has a fixed width of 300.
        StackPanel col = new() { Width = 300 };
        col.Children.Add(Ux.Section(T.Preview));
        int width = _m.PreviewMm();
        bool fiscalOn = _m.FiscalSelected() != null;
        SheetPage? sheetPage = _m.SheetPagePreview();
        LabelPage? labelPage = _m.LabelPagePreview();
        // With a fiscal printer and no sheet or label page, a note replaces the width choice, and
        // the fiscal device list is requested if it is missing.
        if (sheetPage == null && labelPage == null && fiscalOn)
        {
            col.Children.Add(Ux.Caption(_m.FiscalTexts.PreviewNote).TestId("pos-print-docs-preview-fiscal"));
            if (_m.Kkts == null)
            {
                _ = _m.LoadKktsAsync(_shell.Session.Life);
            }
        }
        else if (sheetPage == null && labelPage == null)
        {
            // The 58/80 choice affects only the width of the tape preview.
            col.Children.Add(Choice("pos-print-docs-preview-width", T.Preview,
                (T.PreviewWidth.Replace("{n}", "58"), width == 58, () => _m.SetPreviewMm(58)),
                (T.PreviewWidth.Replace("{n}", "80"), width == 80, () => _m.SetPreviewMm(80))));
        }

        // Only one preview is drawn: sheet, else label, else tape. A fiscal tape's width follows
        // the document columns clamped to 16–64 at 210 per 32 columns, so 48 columns give 315 and
        // none gives 210. Otherwise 58 draws 210 and any other width 280.
        if (sheetPage != null)
        {
            SheetPage sp = sheetPage;
            col.Children.Add(SheetPageView(sp));
        }
        else if (labelPage != null)
        {
            LabelPage lp = labelPage;
            col.Children.Add(LabelPageView(lp));
        }
        else if (_m.Preview() is { } doc)
        {
            // Поворот на 90° показывается в превью так же, как печатается.
            FrameworkElement paper = Paper(doc, fiscalOn
                ? Math.Clamp(doc.Width ?? 32, 16, 64) * 210d / 32d
                : width == 58 ? 210 : 280);
            // A LayoutTransform, unlike a RenderTransform, rotates before layout, so the rotated
            // tape's swapped size takes space in the column.
            if (_m.Effective()?.Rotate == 90)
            {
                paper.LayoutTransform = new RotateTransform(90);
            }

            col.Children.Add(paper);
        }

        // The preview is wrapped in two groups with separate ids: the outer for the pane, the
        // inner for the preview itself.
        _preview.Content = Ux.Group("pos-print-docs-preview-pane", Ux.Group("pos-print-docs-preview", col, T.Preview), T.Preview);
    }

    /// <summary>
    /// Схема листа: размер страницы, поля, логотип и реквизиты; строки документа — условными полосами.
    /// </summary>
    internal static FrameworkElement SheetPageView(SheetPage p)
    {
        // The scale fits the page into 280 by 380, so a 140×380 mm page gives min(2, 1) = 1.
        // Margins, block heights and the outline all use this one scale.
        double scale = Math.Min(280 / p.WidthMm, 380 / p.HeightMm);
        StackPanel body = new()
        {
            Margin = new Thickness(p.Left * scale, p.Top * scale, p.Right * scale, p.Bottom * scale),
        };
        // Logo and requisites blocks show only when enabled, and both share one dock panel.
        if (p.Logo || p.Requisites)
        {
            DockPanel head = new();
            if (p.Logo)
            {
                head.Children.Add(Block("logo", 24 * scale + 8));
            }

            if (p.Requisites)
            {
                head.Children.Add(Block("requisites", 24 * scale + 8));
            }

            body.Children.Add(head);
        }

        // Six grey bars stand for document lines at any page size.
        for (int i = 0; i < 6; i++)
        {
            body.Children.Add(Block("", 6 * scale + 3)); // условные строки документа
        }

        // The outer border is the paper edge. The inner silver border frames the body placed
        // inside the scaled margins.
        Border paper = new()
        {
            Width = p.WidthMm * scale,
            Height = p.HeightMm * scale,
            Background = Brushes.White,
            BorderBrush = Brushes.LightGray,
            BorderThickness = new Thickness(1),
            HorizontalAlignment = HorizontalAlignment.Left,
            Child = new Border
            {
                BorderBrush = Brushes.Silver,
                BorderThickness = new Thickness(0.5),
                Child = body,
            },
        };
        StackPanel col = new()
        {
            Children = { paper, Ux.Caption($"{p.Size} · {p.WidthMm}×{p.HeightMm} mm") },
        };
        AutomationProperties.SetAutomationId(col, "pos-print-docs-sheet-page");
        return col;

        // Local helper that draws grey placeholder blocks with a small gray caption.
        static Border Block(string text, double h) => new()
        {
            Height = h,
            Margin = new Thickness(0, 0, 0, 4),
            Background = new SolidColorBrush(Color.FromRgb(238, 238, 238)),
            Child = new TextBlock
            {
                Text = text,
                FontSize = 9,
                Foreground = Brushes.Gray,
                Margin = new Thickness(3, 1, 3, 1),
            },
        };
    }

    /// <summary>
    /// Схема наклейки: размер, строки и полоса кода, если он есть.
    /// </summary>
    internal static FrameworkElement LabelPageView(LabelPage p)
    {
        // 260 — ширина области превью.
        double scale = Math.Min(260 / p.WidthMm, 300 / p.HeightMm);
        // The scale fits the label into 260 by 300, so a 65×30 mm label gives min(4, 10) = 4. That
        // yields a 260×120 outline with an 8-unit inner margin.
        StackPanel body = new() { Margin = new Thickness(2 * scale) };
        foreach (string line in p.Lines)
        {
            // Each line's font is 2.6 units per scale step but never under 8, so scale 4 gives
            // 10.4. Long lines are trimmed with an ellipsis.
            body.Children.Add(new TextBlock
            {
                Text = line,
                FontSize = Math.Max(8, 2.6 * scale),
                Foreground = Brushes.DimGray,
                TextTrimming = TextTrimming.CharacterEllipsis,
            });
        }

        // Any code shows as one dark bar 8 mm tall at the same scale, whatever its kind.
        if (p.Code != null)
        {
            body.Children.Add(new Border
            {
                Height = 8 * scale,
                Margin = new Thickness(0, 2, 0, 0),
                Background = new SolidColorBrush(Color.FromRgb(48, 48, 48)),
            });
        }

        // ClipToBounds keeps overflowing lines inside the rounded label outline.
        Border paper = new()
        {
            Width = p.WidthMm * scale,
            Height = p.HeightMm * scale,
            Background = Brushes.White,
            BorderBrush = Brushes.Gray,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            Child = body,
            ClipToBounds = true,
            HorizontalAlignment = HorizontalAlignment.Left,
        };
        StackPanel col = new()
        {
            Children = { paper, Ux.Caption($"{p.WidthMm:0.#}×{p.HeightMm:0.#} mm · {p.Output}") },
        };
        AutomationProperties.SetAutomationId(col, "pos-print-docs-label-page");
        return col;
    }

    /// <summary>
    /// Лента чека в превью: моноширинный текст, масштабированный по числу колонок документа;
    /// штрихкоды и QR — условными знаками.
    /// </summary>
    internal static FrameworkElement Paper(PrintDocument doc, double widthPx)
    {
        // минимум 16 колонок — ниже сетка нечитаема
        int columns = Math.Max(16, doc.Width ?? 42);
        // A comma-separated family list lets WPF fall back to Courier New when Consolas is
        // missing.
        FontFamily font = new("Consolas, Courier New");
        // Font size spreads the columns over the width with a 1.66 factor, so 280 units over 42
        // columns give about 11.07.
        double size = widthPx / columns * 1.66;
        StackPanel col = new();
        foreach (PrintLine line in doc.Lines)
        {
            switch (line.Type)
            {
                case "rule":
                    // A rule is a row of dashes exactly as long as the column count.
                    col.Children.Add(Cell(new string('-', columns)));
                    break;
                case "feed":
                    // A feed is empty space of one text height per line, with at least one line.
                    col.Children.Add(new Border { Height = size * Math.Max(1, line.Count ?? 1) });
                    break;
                case "cols":
                {
                    // The right cell is docked first so the left cell fills whatever remains. Both
                    // cells share the line's bold and size.
                    DockPanel cols = new() { LastChildFill = true };
                    TextBlock right = Cell(line.Right ?? "", "right", line.Bold, line.Size);
                    DockPanel.SetDock(right, Dock.Right);
                    cols.Children.Add(right);
                    cols.Children.Add(Cell(line.Left ?? "", bold: line.Bold, sz: line.Size));
                    col.Children.Add(cols);
                    break;
                }
                case "image" when line.Image is { } img:
                    // Images are scaled against 576 source pixels per full width and are never
                    // wider than the tape. So 576 fills the tape and 288 fills half. Undecodable
                    // data draws nothing.
                    if (Png(img) is { } png)
                    {
                        col.Children.Add(new Image
                        {
                            Source = png,
                            Width = Math.Min(widthPx, png.PixelWidth * widthPx / 576.0),
                            HorizontalAlignment = line.Align == "left" ? HorizontalAlignment.Left : HorizontalAlignment.Center,
                            Margin = new Thickness(0, 2, 0, 2),
                        });
                    }

                    break;
                case "barcode":
                    // Barcodes and matrix codes are drawn as text markers around the code value.
                    // They are aligned per line, centred by default.
                    col.Children.Add(new TextBlock
                    {
                        Text = (line.Symbology == "datamatrix" ? "▦ " : "||||| ") + line.Code + (line.Symbology == "datamatrix" ? " ▦" : " |||||"),
                        FontFamily = font,
                        FontSize = size,
                        Foreground = Brushes.Black,
                        TextWrapping = TextWrapping.Wrap,
                        TextAlignment = line.Align switch
                        {
                            "left" => TextAlignment.Left,
                            "right" => TextAlignment.Right,
                            _ => TextAlignment.Center,
                        },
                        Margin = new Thickness(0, 4, 0, 4),
                    });
                    break;
                case "qr":
                    // QR в превью — условная рамка, не настоящий код.
                    col.Children.Add(new Border
                    {
                        Width = size * 7,
                        Height = size * 7,
                        BorderBrush = Brushes.Black,
                        BorderThickness = new Thickness(2),
                        HorizontalAlignment = HorizontalAlignment.Center,
                        Margin = new Thickness(0, 4, 0, 4),
                        Child = new TextBlock
                        {
                            Text = "QR",
                            HorizontalAlignment = HorizontalAlignment.Center,
                            VerticalAlignment = VerticalAlignment.Center,
                            Foreground = Brushes.Black,
                        },
                    });
                    break;
                default:
                    // Other line types draw their text only when present, so a line without text
                    // adds nothing.
                    if (line.Text is { } text)
                    {
                        col.Children.Add(Cell(text, line.Align, line.Bold, line.Size));
                    }

                    break;
            }
        }

        // The width adds 20 for the 10-unit padding on both sides, so the text area equals
        // widthPx.
        Border bevel = new()
        {
            Child = col,
            Width = widthPx + 20,
            Padding = new Thickness(10),
            Background = Brushes.White,
            BorderBrush = Brushes.LightGray,
            BorderThickness = new Thickness(1),
            Margin = new Thickness(0, 6, 0, 6),
            HorizontalAlignment = HorizontalAlignment.Left, // узкая лента, не на всю ширину
        };
        return bevel;

        // A size of 2 or more doubles the font, and all other values keep the base size. Alignment
        // defaults to left here, while barcodes default to centre.
        TextBlock Cell(string text, string? align = null, bool bold = false, int? sz = null) => new()
        {
            Text = text,
            FontFamily = font,
            FontSize = size * (sz is >= 2 ? 2 : 1),
            FontWeight = bold ? FontWeights.Bold : FontWeights.Normal,
            Foreground = Brushes.Black,
            TextWrapping = TextWrapping.Wrap,
            TextAlignment = align switch
            {
                "center" => TextAlignment.Center,
                "right" => TextAlignment.Right,
                _ => TextAlignment.Left,
            },
        };
    }

    /// <summary>Картинка из base64; битые данные просто не показываются.</summary>
    private static BitmapImage? Png(string b64)
    {
        try
        {
            // OnLoad reads the stream during EndInit, and Freeze makes the image read-only, so it
            // stays usable after the stream is dropped.
            BitmapImage image = new();
            image.BeginInit();
            image.StreamSource = new MemoryStream(Convert.FromBase64String(b64));
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();
            image.Freeze();
            return image;
        }
        catch (Exception e) when (e is FormatException or NotSupportedException or IOException or ArgumentException)
        {
            // Bad base64 or bad image data returns null, and Paper then skips the line.
            return null;
        }
    }

    private void RenderFooter()
    {
        PrintDocsUiState u = _m.Ui;
        StackPanel col = new();
        // The cloud notice comes first: a conflict shows as a warning, and any other state as
        // info.
        PrintDocsCloudState? notice = _m.Notice();
        if (notice is { } state)
        {
            StackPanel cloud = new() { Margin = new Thickness(0, 0, 0, 8) };
            cloud.Children.Add(Ux.Banner(_m.NoticeLabel(state),
                state == PrintDocsCloudState.Conflict ? BannerTone.Warning : BannerTone.Info,
                "pos-print-docs-cloud-notice"));
            // Local discard is offered only when CanDiscardLocal, is disabled while busy, and asks
            // again in DiscardLocalAsync.
            if (_m.CanDiscardLocal)
            {
                // Сброс локальных изменений — со своим подтверждением.
                Button discard = Touch(Ux.Button(T.LocalDrop, "pos-print-docs-discard-local",
                    () => _ = DiscardLocalAsync(), ButtonKind.Danger, enabled: !u.Busy));
                discard.HorizontalAlignment = HorizontalAlignment.Left;
                discard.Margin = new Thickness(0, 6, 0, 0);
                cloud.Children.Add(discard);
            }

            col.Children.Add(cloud);
        }

        // Saved and test-ok map to success, pending and queued to warning, and every other value
        // to error. Extra banner text is appended after a dash.
        if (_m.VisibleBanner() is { } banner)
        {
            (BannerTone tone, string tid) = banner switch
            {
                PrintDocsBanner.Saved or PrintDocsBanner.TestOk => (BannerTone.Success, "pos-print-docs-saved"),
                PrintDocsBanner.Pending or PrintDocsBanner.TestQueued => (BannerTone.Warning, "pos-print-docs-pending"),
                _ => (BannerTone.Error, "pos-print-docs-error"),
            };
            string label = _m.BannerLabel(banner) + (u.BannerText is { Length: > 0 } t ? " — " + t : "");
            UIElement item = Ux.Banner(label, tone, tid);
            if (item is FrameworkElement fe)
            {
                fe.Margin = new Thickness(0, 0, 0, 8);
            }

            col.Children.Add(item);
        }

        List<UIElement> actions = [];
        if (u.Kind != null)
        {
            // Сброс возвращает документ текущего уровня к унаследованным настройкам.
            if (u.Level != PrintDocLevel.Page)
            {
                // Reset is offered on every level except Page.
                actions.Add(Touch(Ux.Button(T.Reset, "pos-print-docs-reset",
                    () => _ = _m.ResetAsync(), ButtonKind.Quiet, enabled: !u.Busy)));
            }

            if (_layout == PrintDocsLayout.Steps && !u.ListStep)
            {
                // The preview toggle exists only on Steps outside the list step. It flips view
                // state held here rather than in the model, so it calls Render itself.
                actions.Add(Touch(Ux.Button(_previewStep ? _fw.PreviewBack : _fw.PreviewOpen, "pos-print-docs-preview-open",
                    () =>
                    {
                        _previewStep = !_previewStep;
                        Render();
                    },
                    ButtonKind.Quiet, enabled: true)));
            }

            // Test print is available whenever a document is selected and the model is idle,
            // whether or not anything changed.
            Button testPrint = Touch(Ux.Button("🖨 " + T.TestPrint, "pos-print-docs-test-print",
                () => _ = _m.TestPrintAsync(), ButtonKind.Tonal, enabled: !u.Busy));
            testPrint.ToolTip = _fw.TestKey;
            actions.Add(testPrint);
            // Approve appears only while editing is locked, and it runs UnlockAsync.
            if (!u.Unlocked)
            {
                actions.Add(Touch(Ux.Button(T.Approve, "pos-print-docs-approve",
                    () => _ = UnlockAsync(), ButtonKind.Normal, enabled: !u.Busy)));
            }

            // Save is enabled by the same rule as Ctrl+S: idle, changed or locked, and no code
            // errors. When code errors exist, a caption is added.
            Button save = Touch(Ux.Button(T.Save, "pos-print-docs-save", () => _ = _m.SaveAsync(),
                ButtonKind.Primary, enabled: !u.Busy && (u.Dirty || !u.Unlocked) && !_m.HasCodeErrors));
            save.ToolTip = _fw.SaveKey;
            actions.Add(save);
            if (_m.HasCodeErrors)
            {
                col.Children.Add(Ux.Caption("⚠ " + _w.CodeErrorSave));
            }
        }

        col.Children.Add(Ux.Group("pos-print-docs-actions", ActionsRow(actions), T.Save));
        // Inserted at index 0 after everything else, so the denied note heads the footer, above
        // notices and banners.
        if (!u.Unlocked && u.Kind != null)
        {
            col.Children.Insert(0, Ux.Caption(T.Denied));
        }

        _footer.Content = col;
    }

    /// <summary>Сброс локальных изменений — после подтверждения.</summary>
    private async Task DiscardLocalAsync()
    {
        // Only a true result from the dialog goes on; any other result keeps the local changes.
        if (!await MessageBox.ShowAsync(this, new GarvoraDialog
        {
            Title = T.LocalDrop,
            Content = MessageBox.Message(T.LocalDropConfirm),
            PrimaryText = T.LocalDropYes,
            SecondaryText = T.LocalKeep,
            IsDestructive = true,
            PrimaryTestId = "pos-print-docs-discard-local-yes",
            SecondaryTestId = "pos-print-docs-discard-local-keep",
        }))
        {
            return;
        }

        // A failed discard is reported only when editing is locked at that point. A failure while
        // unlocked shows nothing here.
        if (!await _m.DiscardLocalAsync() && !_m.Ui.Unlocked)
        {
            // Отказ без доступа — доступ пропал посреди вопроса.
            _shell.Session.ShowFlash(T.Denied);
        }
    }

    /// <summary>
    /// Запрос доступа к правке; при отказе экран остаётся открытым и показывает сообщение.
    /// </summary>
    private async Task UnlockAsync()
    {
        // A refused unlock leaves the sheet open and shows a flash. Success shows nothing here.
        if (!await _m.UnlockAsync())
        {
            _shell.Session.ShowFlash(T.Denied);
        }
    }

    private static void ToolTipSet(FrameworkElement c, string tip)
    {
        // An empty hint sets neither a tooltip nor help text.
        if (tip.Length == 0)
        {
            return;
        }

        c.ToolTip = tip;
        AutomationProperties.SetHelpText(c, tip);
    }

    private static UIElement ActionsRow(IReadOnlyList<UIElement> buttons)
    {
        // Buttons align right and wrap. Each gets an 8-unit left gap, replacing the margin Touch
        // set.
        WrapPanel row = new() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
        foreach (UIElement b in buttons)
        {
            if (b is FrameworkElement fe)
            {
                fe.Margin = new Thickness(8, 0, 0, 6);
            }

            row.Children.Add(b);
        }

        return row;
    }

    /// <summary>Enter сохраняет изменённый документ.</summary>
    public bool OnEnter()
    {
        PrintDocsUiState? u = _m.Ui;
        // Enter saves only a selected, changed, idle document without code errors. Unlike Ctrl+S,
        // it does not save when editing is merely locked. It returns true either way.
        if (u is { Kind: not null, Dirty: true, Busy: false } && !_m.HasCodeErrors)
        {
            _ = _m.SaveAsync();
        }

        return true;
    }
}
