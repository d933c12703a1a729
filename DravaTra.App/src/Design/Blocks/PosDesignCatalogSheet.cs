/*
 * Builds the catalog design sheet from a snapshot taken from the order-taking view: view choices,
 * optional tile-size and column sections, photo and price toggles, name-line choices and a reset
 * button. The constructor records the step count, frames the content, renders once and then hands
 * Render to PosDesignBlockSheets.Live. Each Render clears the column and rebuilds the footer
 * before anything else, so calling it again replaces the controls instead of appending to them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using DravaTra.App.Design.Commands;
using DravaTra.App.Screens;
using DravaTra.App.Strings;
using DravaTra.App.Ui;

namespace DravaTra.App.Design.Blocks;

/// <summary>
/// «Каталог» — лист режима проектирования: вид, размер плитки, колонки, фото и цена, строки имени.
/// Показывается лишь при открытом приёме заказа; подвал считает шаги с момента открытия листа.
/// </summary>
public sealed class PosDesignCatalogSheet : UserControl, IPosSheet
{
    private readonly StackPanel _col = new();
    private readonly Border _foot = new();
    private readonly PosDesignEditor _ed;
    /// <summary>
    /// Step count taken when the sheet is built; every render passes this same value to Footer, so
    /// the footer always measures from the moment the sheet opened.
    /// </summary>
    private readonly int _openedAt;

    public PosDesignCatalogSheet(PosDesignEditor ed)
    {
        _ed = ed;
        // Read before the first Render so that the first footer is built with this starting count.
        _openedAt = PosDesignBlockSheets.Steps(ed);
        Content = PosSheet.Frame(PosAppStrings.DesignModeCatalogTitle, _col, () => ed.Shell.Close(this), "pos-dm-catalog",
            footer: _foot, scrolls: true, shared: true);
        Render();
        PosDesignBlockSheets.Live(this, ed, Render);
    }

    // ------------------------------------------------------------------ вёрстка

    private void Render()
    {
        _col.Children.Clear();
        // The footer is rebuilt before the view check, so with no order-taking view open the sheet
        // shows an empty column and only the footer.
        _foot.Child = PosDesignBlockSheets.Footer(_ed, _openedAt);

        OrderTakingView? view = _ed.Shell.TakingView;
        if (view is null)
        {
            return;
        }

        PosDesignBlockStrings st = PosDesignBlockSheets.Strings(_ed);
        // Item1 holds the current catalog settings and Item2 tells whether they are bound to this
        // device, which adds the device caption below the view choices.
        ValueTuple<PosCatalogNow, bool> snap = view.DesignCatalogNow();
        PosCatalogNow now = snap.Item1;
        bool deviceBound = snap.Item2;
        // Every control on this sheet reports its changes with the same catalog toast.
        string toast = st.ToastCatalog;
        _col.Children.Add(PosDesignBlockSheets.Choices(_ed, PosDesignCatalogRules.Views(now), "pos-dm-catalog-view-", st.ViewName, toast));
        if (deviceBound)
        {
            _col.Children.Add(Ux.Caption(st.DeviceOwn));
        }

        IReadOnlyList<PosDesignChoice> sizes = PosDesignCatalogRules.Sizes(now);
        // An empty list from the rules hides the section heading as well as the buttons; the
        // column section below follows the same rule.
        if (sizes.Count > 0)
        {
            _col.Children.Add(Ux.Section(st.TileSize));
            _col.Children.Add(PosDesignBlockSheets.Choices(_ed, sizes, "pos-dm-catalog-size-", st.SizeName, toast));
        }

        IReadOnlyList<PosDesignChoice> columns = PosDesignCatalogRules.Columns(now);
        if (columns.Count > 0)
        {
            _col.Children.Add(Ux.Section(st.Columns));
            _col.Children.Add(PosDesignBlockSheets.Choices(_ed, columns, "pos-dm-catalog-cols-",
                t => t == "auto" ? st.Auto : t, toast));
        }

        var toggles = new WrapPanel { Margin = new System.Windows.Thickness(0, 2, 0, 8) };
        PosDesignChoice? photo = PosDesignCatalogRules.Photo(now);
        // The photo rule can return null, and then no photo toggle is added; price has no such
        // check and always gets a toggle.
        if (photo is not null)
        {
            toggles.Children.Add(PosDesignBlockSheets.Toggle(_ed, st.Photo, photo.Current, "pos-dm-catalog-photo", photo.Op, toast));
        }
        PosDesignChoice price = PosDesignCatalogRules.Price(now);
        toggles.Children.Add(PosDesignBlockSheets.Toggle(_ed, st.Price, price.Current, "pos-dm-catalog-price", price.Op, toast));
        _col.Children.Add(toggles);

        _col.Children.Add(Ux.Section(st.NameLines));
        // Name-line values are shown raw, with no localized label.
        _col.Children.Add(PosDesignBlockSheets.Choices(_ed, PosDesignCatalogRules.Lines(now), "pos-dm-catalog-lines-", t => t, toast));
        // The reset button comes last and runs the op from PosDesignCatalogRules.Reset with the
        // catalog toast.
        _col.Children.Add(PosDesignBlockSheets.ResetButton(_ed, "pos-dm-catalog-reset", PosDesignCatalogRules.Reset(), toast));
    }
}
