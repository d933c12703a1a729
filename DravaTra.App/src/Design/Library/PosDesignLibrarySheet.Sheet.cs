/*
 * Lets design mode find elements and place them on the sale screen, rebuilding its whole content
 * on each change. The constructor lays out the search box, the filter row, an optional
 * new-own-button action and the scrolling list, then subscribes Render to the library's Changed
 * event. Typing in the search box, tapping a filter chip, flipping the order chip or any library
 * change all redraw both the chip row and the grouped list. Each Put button hands its item and op
 * back to the library, so the library, not the sheet, changes the design. OnClosed must run when
 * the sheet goes away to drop the subscription.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using DravaTra.App.Design.Library;
using DravaTra.App.Design.TextInput;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Design.Keyboard;

namespace DravaTra.Design.Session;

/// <summary>
/// The design library drawer: the sale screen's elements that are hidden or new here, and the own buttons, found by
/// filter and search, grouped by frequency or by section, each put on the screen with one tap (or onto a function-pad
/// key when opened for one). A new own button starts from here.
/// </summary>
public sealed class PosDesignLibrarySheet : UserControl, IPosSheet
{
    private readonly PosDesignLibrary _lib;
    /// <summary>
    /// When set, the sheet was opened for a function-pad key; it narrows the items the library
    /// offers and is passed on to the own-button wizard.
    /// </summary>
    private readonly int? _padSlot;
    private readonly TextBox _search = new() { MinWidth = 200 };
    private readonly StackPanel _list = new();
    private readonly StackPanel _filters = new() { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 6, 0, 6) };
    /// <summary>
    /// The only filter state the sheet keeps itself; the order choice lives on the library.
    /// </summary>
    private PosDesignLibFilter _filter = PosDesignLibFilter.All;

    public PosDesignLibrarySheet(PosDesignLibrary lib, int? padSlot)
    {
        _lib = lib;
        _padSlot = padSlot;
        AutomationProperties.SetAutomationId(_search, "pos-dm-lib-search");
        AutomationProperties.SetName(_search, PosAppStrings.DesignModeLibSearch);
        PosDesignTextInput.Attach(_search, PosDesignFieldKind.Names, lib.Shell.Session.Locale);
        _search.TextChanged += (_, _) => Render();
        var body = new DockPanel();
        var head = new StackPanel();
        head.Children.Add(_search);
        head.Children.Add(_filters);
        DockPanel.SetDock(head, Dock.Top);
        body.Children.Add(head);
        // Checked once at construction, so the new-own-button action is either in the layout from
        // the start or absent for the sheet's life.
        if (!lib.AtLimit)
        {
            var own = Ux.Button("＋ " + PosAppStrings.DesignModeLibOwnNew, "pos-dm-lib-own-new", () => lib.OpenWizard(padSlot));
            // Docked children must be added before the scroll viewer, because the DockPanel's last
            // child fills whatever space the head and this button leave.
            DockPanel.SetDock(own, Dock.Bottom);
            body.Children.Add(own);
        }
        body.Children.Add(new ScrollViewer { Content = _list, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
        Content = PosSheet.Frame(PosAppStrings.DesignModeLibTitle, body, () => lib.Shell.Close(this), "pos-dm-lib");
        // Paired with OnClosed; without the unsubscribe the library would keep the sheet alive and
        // redraw it after it closes.
        lib.Changed += Render;
        Render();
    }

    public void OnClosed() => _lib.Changed -= Render;

    private void Render()
    {
        // The chips are recreated on every render so that exactly one filter chip shows as
        // selected, the one matching _filter.
        _filters.Children.Clear();
        foreach (var (filter, label) in new[]
        {
            (PosDesignLibFilter.All, PosAppStrings.DesignModeLibAll), (PosDesignLibFilter.Hidden, PosAppStrings.DesignModeLibHidden),
            (PosDesignLibFilter.New, PosAppStrings.DesignModeLibNew), (PosDesignLibFilter.Own, PosAppStrings.DesignModeLibOwn),
        })
            _filters.Children.Add(Ux.Chip(label, _filter == filter, "pos-dm-lib-filter-" + filter.ToString().ToLowerInvariant(), () =>
            {
                _filter = filter;
                Render();
            }));
        // A library with no stored order shows items by frequency, and the chip then reads as off.
        var order = _lib.Order ?? PosDesignLibOrder.Frequent;
        _filters.Children.Add(Ux.Chip(PosAppStrings.DesignModeLibBySections, order == PosDesignLibOrder.Sections, "pos-dm-lib-by-sections", () =>
        {
            // Flips between the two orders; from any value other than Sections it goes to
            // Sections.
            _lib.Order = order == PosDesignLibOrder.Sections ? PosDesignLibOrder.Frequent : PosDesignLibOrder.Sections;
            Render();
        }));
        _list.Children.Clear();
        // The search text is read fresh here, so each keystroke regroups the items.
        var groups = PosDesignLibraryRules.Groups(_lib.Items(_padSlot), _filter, _search.Text, _lib.BusinessType, order);
        if (groups.Count == 0) _list.Children.Add(Ux.Muted(PosAppStrings.DesignModeLibEmpty));
        foreach (var group in groups)
        {
            // The own and frequent groups get fixed titles; any other group id is taken as a zone
            // and falls back to the raw id when the zone has no name.
            var title = group.Id switch
            {
                PosDesignLibraryRules.OwnGroup => PosAppStrings.DesignModeLibOwn,
                PosDesignLibraryRules.FrequentGroup => PosAppStrings.DesignModeLibAll,
                _ => _lib.Names.ZoneName(group.Id) ?? group.Id,
            };
            var section = new StackPanel { Margin = new Thickness(0, 8, 0, 0) };
            section.Children.Add(Ux.Section(title));
            foreach (var item in group.Items) section.Children.Add(Item(item));
            AutomationProperties.SetAutomationId(section, group.AutomationId);
            _list.Children.Add(section);
        }
    }

    private UIElement Item(PosDesignLibItem item)
    {
        var row = new DockPanel { Margin = new Thickness(0, 2, 0, 2) };
        var put = Ux.Button(PosAppStrings.DesignModeLibPut, "pos-dm-lib-put-" + item.Tail, () =>
        {
            // A button can be enabled without an op, in which case the tap does nothing.
            if (item.Put.Op is { } op) _lib.Put(item, op);
        }, ButtonKind.Tonal, item.Put.Enabled);
        put.MinHeight = _lib.MinTarget;
        // WPF shows no tooltip on a disabled control by default, so ShowOnDisabled is needed for
        // the refusal reason to reach the user.
        if (!item.Put.Enabled && item.Put.Refuse is { } refuse && _lib.Names.Refuse(refuse, null, item.Name) is { } why)
        {
            put.ToolTip = why;
            ToolTipService.SetShowOnDisabled(put, true);
        }
        DockPanel.SetDock(put, Dock.Right);
        row.Children.Add(put);
        var name = Ux.Text((item.New ? "● " : "") + item.Name);
        name.VerticalAlignment = VerticalAlignment.Center;
        name.TextWrapping = TextWrapping.Wrap;
        row.Children.Add(name);
        AutomationProperties.SetAutomationId(row, "pos-dm-lib-item-" + item.Tail);
        // The status carries the item's problem first, then "new", else an empty string.
        AutomationProperties.SetItemStatus(row, item.Problem ?? (item.New ? "new" : ""));
        return row;
    }
}
