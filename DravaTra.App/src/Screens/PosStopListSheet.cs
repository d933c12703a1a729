/*
 * Shows menu items that can be taken off sale or returned to sale. Render reads the menu and the
 * UI state through delegates each time it runs. It splits the rows by the search text into out-now
 * and in-sale groups, and gives them buttons that report a PosStopMode through _set. While an item
 * is busy, every button is built disabled and Set drops clicks; the busy item's name gets a
 * trailing ellipsis. The owner calls Refresh after state changes, and closing the sheet runs
 * _closed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using Garvora.Orders.Hall;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Taking;

namespace DravaTra.App.Screens;

/// <summary>
/// Out-of-stock list, shown on the shell's sheet layer.
/// </summary>
public sealed class PosStopListSheet : UserControl, IPosSheet {
    private readonly PosTemplateCommandTexts _st;
    /// <summary>
    /// The menu and UI state are delegates, not stored values, so each render sees their current
    /// contents.
    /// </summary>
    private readonly Func<IReadOnlyList<CdnCategory>> _menu;
    private readonly Func<PosStopListUi> _ui;
    private readonly Action<PosStopRow, PosStopMode> _set;
    private readonly Action _closed;
    private readonly TextBox _search;
    private readonly ContentControl _list;

    public PosStopListSheet(PosShell shell, PosTemplateCommandTexts st,
        Func<IReadOnlyList<CdnCategory>> menu, Func<PosStopListUi> ui,
        Action<PosStopRow, PosStopMode> set, Action closed,
        Action? print = null, string? locale = null) {
        _st = st;
        _menu = menu;
        _ui = ui;
        _set = set;
        _closed = closed;
        _list = new ContentControl { IsTabStop = false, Focusable = false };
        // The placeholder drops the "{items}" token and trailing ellipses or spaces, then adds one
        // ellipsis: "Search {items}…" becomes "Search…".
        _search = Ux.Input(Ux.Id("pos-stop-list-search"),
            string.Concat(st.StopSearch.Replace("{items}", "")
                .TrimEnd('…', ' '), "…"));
        // Each keystroke re-renders the whole list with the new filter.
        _search.TextChanged += (_, _) => Render();

        UIElement list = Ux.Caption(st.StopSubtitle);
        PosPrintDocsWords docs = new(locale);
        // The print button appears only when a print callback is supplied, placed beside the
        // subtitle.
        if (print is not null) {
            Action guarded = print;
            Button printButton = Ux.Button(docs.StopListPrint,
                Ux.Id("stop-list-print"), guarded,
                ButtonKind.Tonal);
            AutomationProperties.SetHelpText(printButton, docs.StopListPrintHint);
            list = Ux.Split(list, printButton);
        }
        Content = PosSheet.Frame(st.StopList, Ux.Column(8, list, _search, _list),
            () => shell.Close(this), "pos-stop-list", saveSession: true, trapFocus: true);
        AutomationProperties.SetName(this, st.StopList);
        Loaded += (_, _) => _search.Focus();
        Render();
    }

    public void Refresh() => Render();
    void IPosSheet.OnClosed() => _closed();

    /// <summary>
    /// Read fresh on every access, so each button and row checks the current busy item.
    /// </summary>
    private string? Busy => _ui().BusyItemId;

    private void Render() {
        IReadOnlyList<PosStopRow> rows = PosStopList.Rows(_menu());
        StackPanel column = Ux.Column(4);
        string? error = _ui().Error;
        if (error is not null) {
            column.Children.Add(Ux.Banner(error, BannerTone.Error, "pos-stop-list-error"));
        }
        // An empty menu stops here with only the error banner, if any, and an empty-menu note; no
        // sections are shown.
        if (rows.Count == 0) {
            column.Children.Add(Ux.Group("pos-stop-list-empty",
                Ux.Caption(_st.StopEmptyMenu)));
            _list.Content = column;
            return;
        }

        (IReadOnlyList<PosStopRow> out_, IReadOnlyList<PosStopRow> inStock) =
            PosStopList.Split(rows, _search.Text);
        column.Children.Add(Ux.Section(_st.StopOutNow));
        if (out_.Count == 0) {
            column.Children.Add(Ux.Caption(_st.StopOutNowEmpty));
        }
        foreach (PosStopRow row in out_) {
            column.Children.Add(RowFor(row,
                Ux.Button(_st.StopRestore, Ux.Id("pos-stop-return-" + row.Item.Id),
                    () => Set(row, PosStopMode.Restore), ButtonKind.Normal,
                    Busy is null)));
        }

        column.Children.Add(Ux.Section(_st.StopInSale));
        // "Nothing found" shows only when both groups are empty; the out-now caption above still
        // appears in that case.
        if (inStock.Count == 0 && out_.Count == 0) {
            column.Children.Add(Ux.Group("pos-stop-list-nothing",
                Ux.Caption(_st.StopNothingFound)));
        }
        foreach (PosStopRow row in inStock) {
            column.Children.Add(RowFor(row, Ux.Row(
                Ux.Button(_st.StopUntilEod, Ux.Id("pos-stop-today-" + row.Item.Id),
                    () => Set(row, PosStopMode.UntilEndOfDay), ButtonKind.Normal,
                    Busy is null),
                Ux.Button(_st.StopOne, Ux.Id("pos-stop-one-" + row.Item.Id),
                    () => Set(row, PosStopMode.OneOrder), ButtonKind.Primary,
                    Busy is null))));
        }
        _list.Content = column;
    }

    private UIElement RowFor(PosStopRow r, UIElement actions) {
        // The ellipsis marks the row whose change is in progress.
        TextBlock name = Ux.Text(r.Item.Name + (Busy == r.Item.Id ? " …" : ""));
        name.VerticalAlignment = VerticalAlignment.Center;
        return Ux.Group("pos-stop-row-" + r.Item.Id,
            Ux.Split(name, actions), r.Item.Name);
    }

    private void Set(PosStopRow row, PosStopMode mode) {
        // Buttons rendered before an item became busy stay enabled, so this check drops those
        // clicks as well.
        if (Busy is not null) { return; }
        _set(row, mode);
    }
}
