/*
 * Builds the design sheet for one list. The supported view kinds are looked up in three tables in
 * turn. Render resolves the list's current view from the design rules and returns with only the
 * footer when there is no design or no resolved view. It then adds, in order: view choices (only
 * when there is more than one), density, field toggles, sort (only when there is more than one), a
 * collapsible field-order section, the preview and reset. _orderOpen survives re-renders.
 * ToggleOrder flips it, rebuilds the sheet and then restores focus through FocusOrder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DravaTra.App.Design.Commands;
using DravaTra.App.Design.ServiceWindows;
using DravaTra.App.Design.Windows.Money;
using DravaTra.App.Screens;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Design.Model;
using DravaTra.Design.Texts;

namespace DravaTra.App.Design.Blocks;

/// <summary>
/// «Список на странице» — лист режима проектирования для одного списка: вид, плотность, поля,
/// сортировка и порядок полей, а ниже — предпросмотр строк. Допустимые виды берутся из экрана
/// приёма заказа, денежных или служебных окон.
/// </summary>
public sealed partial class PosDesignListViewSheet : UserControl, IPosSheet
{
    private readonly StackPanel _col = new();
    private readonly Border _foot = new();
    private readonly PosDesignEditor _ed;
    private readonly string _list;
    private readonly int _openedAt;
    /// <summary>
    /// Whether the field-order section is expanded; Render reads it but never resets it, so an open
    /// section stays open across rebuilds.
    /// </summary>
    private bool _orderOpen;

    public PosDesignListViewSheet(PosDesignEditor ed, string listId)
    {
        _ed = ed;
        _list = listId;
        _openedAt = PosDesignBlockSheets.Steps(ed);
        Content = PosSheet.Frame(Title(ed, listId), _col, () => ed.Shell.Close(this),
            "pos-dm-listview", footer: _foot, scrolls: true, shared: true);
        Render();
        PosDesignBlockSheets.Live(this, ed, Render);
    }

    /// <summary>«Список на странице» с его именем — там, где имя у списка есть.</summary>
    internal static string Title(PosDesignEditor ed, string listId)
    {
        // "ticketLines" is named by the list toast string and other lists by the names texts. A
        // null or empty name gives the bare title; otherwise the name is appended after " · ".
        string? name = listId == "ticketLines" ? PosDesignBlockSheets.Strings(ed).ToastList : ed.Names.ListName(listId);
        return string.IsNullOrEmpty(name) ? PosAppStrings.DesignModeListViewTitle : PosAppStrings.DesignModeListViewTitle + " · " + name;
    }

    private static IReadOnlyCollection<string> Supported(string listId) =>
        OrderTakingView.DesignListViews.GetValueOrDefault(listId)
        ?? PosMoneyWindowLists.Declared.GetValueOrDefault(listId)
        ?? PosServiceWindowLists.Declared.GetValueOrDefault(listId)
        ?? [];

    private void Render()
    {
        _col.Children.Clear();
        _foot.Child = PosDesignBlockSheets.Footer(_ed, _openedAt);
        // Both a missing rule set and a rule set without a design end the render here, leaving
        // only the footer.
        PosScreenDesign? design = _ed.Rules?.Design;
        if (design is null)
        {
            return;
        }

        PosDesignBlockStrings st = PosDesignBlockSheets.Strings(_ed);
        PosDesignModeNamesTexts names = _ed.Names;
        IReadOnlyCollection<string> supported = Supported(_list);
        PosResolvedListView? now = PosDesignListViewRules.Now(design, _list, supported);
        if (now is null)
        {
            return;
        }

        // The title also serves as the toast for every control below, and an unnamed list falls
        // back to the list toast string.
        string title = _list == "ticketLines" ? st.ToastList : names.ListName(_list) ?? st.ToastList;
        IReadOnlyList<PosDesignChoice> views = PosDesignListViewRules.Views(_list, now, supported);
        // With a single allowed view there is nothing to choose, so the section is left out.
        if (views.Count > 1)
        {
            _col.Children.Add(Ux.Section(PosAppStrings.DesignModeListViewView));
            _col.Children.Add(PosDesignBlockSheets.Choices(_ed, views, "pos-dm-listview-view-", v => ViewName(v, names), title));
        }

        _col.Children.Add(Ux.Section(PosAppStrings.DesignModeListViewDensity));
        _col.Children.Add(PosDesignBlockSheets.Choices(_ed, PosDesignListViewRules.Densities(_list, now),
            "pos-dm-listview-density-", v => DensityName(v, names), title));

        IReadOnlyList<PosDesignListField> fields = PosDesignListViewRules.Fields(_list, now);
        _col.Children.Add(Ux.Section(PosAppStrings.DesignModeListViewFields));
        var toggles = new WrapPanel { Margin = new System.Windows.Thickness(0, 2, 0, 8) };
        // Every field gets a toggle, enabled or not; required ones also get help text for
        // assistive tools.
        foreach (PosDesignListField field in fields)
        {
            ToggleButton toggle = PosDesignBlockSheets.Toggle(_ed, (field.Required ? "🔒 " : "") + FieldName(field.Id, st),
                field.On, "pos-dm-listview-field-" + field.Id, field.Toggle, title);
            if (field.Required)
            {
                AutomationProperties.SetHelpText(toggle, PosAppStrings.DesignModeFlagRequired);
            }
            toggles.Children.Add(toggle);
        }
        _col.Children.Add(toggles);

        IReadOnlyList<PosDesignChoice> sorts = PosDesignListViewRules.Sorts(_list, now);
        if (sorts.Count > 1)
        {
            _col.Children.Add(Ux.Section(PosAppStrings.DesignModeListViewSort));
            _col.Children.Add(PosDesignBlockSheets.Choices(_ed, sorts, "pos-dm-listview-sort-", s => SortName(s, st), title));
        }

        // The arrow shows the expanded state. The button is rebuilt on each render, which is why
        // FocusOrder finds it again by automation id rather than keeping a reference.
        var order = Ux.Button((_orderOpen ? "▾ " : "▸ ") + st.FieldOrder, "pos-dm-listview-field-order", ToggleOrder, ButtonKind.Quiet, true);
        order.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
        order.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
        order.FontWeight = System.Windows.FontWeights.SemiBold;
        order.Margin = new System.Windows.Thickness(0, 0, 0, 4);
        PosDesignBlockSheets.Target(order, _ed);
        AutomationProperties.SetName(order, st.FieldOrder);
        // Status strings stay in English because they are automation values, not visible text.
        AutomationProperties.SetItemStatus(order, _orderOpen ? "expanded" : "collapsed");
        _col.Children.Add(order);

        if (_orderOpen)
        {
            // Only enabled fields get order rows, so a field that is switched off cannot be moved
            // here.
            foreach (PosDesignListField field in fields.Where(static f => f.On))
            {
                _col.Children.Add(OrderRow(field, FieldName(field.Id, st), title));
            }
        }

        // The preview uses the same field-name chain for ids that have no sample value of their
        // own.
        _col.Children.Add(Preview(now, st, id => FieldName(id, st)));
        _col.Children.Add(PosDesignBlockSheets.ResetButton(_ed, "pos-dm-listview-reset", PosDesignListViewRules.Reset(_list), title));
    }

    /// <summary>Раскрывает или сворачивает «Порядок полей» и перерисовывает лист.</summary>
    private void ToggleOrder()
    {
        _orderOpen = !_orderOpen;
        // The sheet must be rebuilt before focusing, because the button and rows being focused
        // only exist after Render.
        Render();
        FocusOrder();
    }

    /// <summary>После перерисовки — фокус на кнопке «Порядок полей»; если он раскрыт, в видимую область прокручиваются кнопка и строки полей под ней.</summary>
    private void FocusOrder()
    {
        // Queued at Loaded priority so it runs after the new elements are laid out; before layout
        // their ActualHeight and ActualWidth are zero.
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new Action(() =>
        {
            foreach (object child in _col.Children)
            {
                if (child is Button { } button && AutomationProperties.GetAutomationId(button) == "pos-dm-listview-field-order")
                {
                    button.Focus();
                    if (!_orderOpen)
                    {
                        return;
                    }

                    int index = _col.Children.IndexOf(button);
                    double height = button.ActualHeight;
                    // Adds up the height and vertical margins of the Grid rows directly after the
                    // button, stopping at the first child that is not a Grid.
                    for (int i = index + 1; i < _col.Children.Count && _col.Children[i] is Grid row; i++)
                    {
                        height += row.ActualHeight + row.Margin.Top + row.Margin.Bottom;
                    }
                    // The width is kept at least 1 so the target rectangle is never empty, even if
                    // the button has not been measured.
                    button.BringIntoView(new System.Windows.Rect(0, 0, System.Math.Max(1, button.ActualWidth), height));
                    return;
                }
            }
        }));
    }
}
