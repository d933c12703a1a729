/*
 * A design-mode side sheet lists the categories of one tree level in draft order and lets the user
 * move each up or down, open its subcategories or reset the level. The current level lives in
 * _parent, with empty meaning the root. Render rebuilds the whole column from the shell's taking
 * view over the editor's draft order, and PosDesignBlockSheets.Live is handed Render as well.
 * Every change computes a full id list with PosCategoryOrder.Move and submits it through Step as a
 * SetCategoryOrder op for the current level.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using DravaTra.App.Design.Commands;
using DravaTra.App.Screens;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Design.Model;
using DravaTra.Service.Arrange;

namespace DravaTra.App.Design.Blocks;

// Топ-категориите и подкатегориите се виждат и подреждат като ЕДИН списък
// за текущото ниво, а не като лента и отделно дърво.
//
// Движението е ▲/▼, без drag&drop. Новият ред идва от `PosCategoryOrder.Move`.
public sealed class PosDesignCategoryOrderSheet : UserControl, IPosSheet
{
    private readonly PosDesignEditor _ed;

    // Къде сме в дървото; празно е коренът.
    private string _parent = "";

    /// <summary>
    /// Cleared and refilled on every Render, so no row outlives a redraw.
    /// </summary>
    private readonly StackPanel _col = new();

    public PosDesignCategoryOrderSheet(PosDesignEditor ed)
    {
        _ed = ed;
        Content = PosSheet.Frame(
            PosAppStrings.DesignModeCoEntry, _col,
            back: () => ed.Shell.Close(this),
            gesture: "pos-dm-catorder", refs: null, ws: null, list: true);
        Render();
        PosDesignBlockSheets.Live(this, ed, Render);
    }

    public static void Open(PosDesignEditor ed) => ed.Shell.Open(
        new PosDesignCategoryOrderSheet(ed),
        "design-catorder", SheetPlacement.Right, 440);

    /// <summary>
    /// Returns false at the root or when there is no taking view; otherwise climbs one level,
    /// redraws and returns true.
    /// </summary>
    public bool OnBack()
    {
        if (_parent.Length == 0) return false;
        var t = _ed.Shell.TakingView;
        if (t is null) return false;
        _parent = t.DesignCategoryParent(_parent);
        Render();
        return true;
    }

    /// <summary>
    /// Sends the complete new order for the current level; reset passes null ids.
    /// </summary>
    private void Step(IReadOnlyList<string> ids)
        => PosDesignBlockSheets.Step(
            _ed, PosDesignOp.SetCategoryOrder(_parent, ids), PosAppStrings.DesignModeCoEntry);

    private void Render()
    {
        _col.Children.Clear();
        var t = _ed.Shell.TakingView;
        // Without a taking view the sheet stays empty.
        if (t is null) return;
        // Нивото се изчислява върху черновата подредба — вижда се това,
        // което ще бъде записано.
        var o = t.DesignCategoryLevel(_parent, _ed.DraftCategoryOrder);
        // When the remembered parent no longer yields a trail, the level falls back to the root.
        if (_parent.Length > 0 && o.Trail.Count == 0) _parent = "";
        if (_parent.Length > 0)
        {
            var b = Ux.Button(
                "⬅ " + PosAppStrings.DesignModeBack, "pos-catorder-back",
                () => OnBack(), ButtonKind.Quiet);
            b.HorizontalAlignment = HorizontalAlignment.Left;
            b.SetResourceReference(MinHeightProperty, "Pos.Size.Target");
            _col.Children.Add(b);
        }
        _col.Children.Add(Ux.Section(
            _parent.Length == 0
                ? PosAppStrings.DesignModeCoRoot
                : string.Join(" › ", o.Trail.Select(c => c.Name)) + " · "
                    + PosAppStrings.DesignModeCoSub));
        // Each move closure captures this snapshot, so a move is computed against the order shown
        // when the row was drawn.
        var ids = o.Kids.Select(c => c.Id).ToList();
        if (ids.Count == 0)
            _col.Children.Add(Ux.Caption(PosAppStrings.DesignModeCoEmpty));
        for (var i = 0; i < o.Kids.Count; i++)
        {
            var c = o.Kids[i];
            var id = c.Id;
            var name = Ux.Text(
                c.Name, "Garvora.Text.Body", null, true, true);
            name.VerticalAlignment = VerticalAlignment.Center;
            name.TextTrimming = TextTrimming.CharacterEllipsis;
            name.TextWrapping = TextWrapping.NoWrap;
            // Up is disabled on the first row and down on the last; with three categories, row 0
            // can only go down and row 2 can only go up.
            var up = Small(
                "▲", "pos-catorder-up-" + id,
                PosAppStrings.DesignModeActUp + ": " + c.Name, i > 0,
                () => Step(PosCategoryOrder.Move(
                    ids, id, CategoryMoveKind.MoveUp, 0)));
            var dn = Small(
                "▼", "pos-catorder-down-" + id,
                PosAppStrings.DesignModeActDown + ": " + c.Name, i < ids.Count - 1,
                () => Step(PosCategoryOrder.Move(
                    ids, id, CategoryMoveKind.MoveDown, 0)));
            var moves = Ux.Row(up, dn);
            // Подмениюто се предлага само където **има** какво да се подреди.
            if (t.DesignCategoryHasKids(id))
                moves.Children.Add(Small(
                    "›", "pos-catorder-sub-" + id,
                    PosAppStrings.DesignModeCoSub + ": " + c.Name, true,
                    () => { _parent = id; Render(); }));
            var row = Ux.Split(name, moves);
            row.Margin = new Thickness(0, 0, 0, 6);
            _col.Children.Add(Ux.Group("pos-catorder-row-" + id, row, c.Name));
        }
        // Reset is enabled only when o.PlaceHas is true, and it submits null instead of an id
        // list.
        var reset = Ux.Button(
            "↺ " + PosAppStrings.DesignModeCsAsPoint, "pos-catorder-reset",
            () => Step(null), ButtonKind.Normal, enabled: o.PlaceHas);
        reset.HorizontalAlignment = HorizontalAlignment.Left;
        reset.Margin = new Thickness(0, 6, 0, 0);
        _col.Children.Add(reset);
    }

    /// <summary>
    /// The glyph alone says little, so the accessible name and tooltip carry the action and
    /// category name; the resource sizes make it a touch-sized target.
    /// </summary>
    private static Button Small(
        string glyph, string id, string name, bool enabled, Action run)
    {
        var b = Ux.Button(glyph, id, run, ButtonKind.Normal, enabled);
        AutomationProperties.SetName(b, name);
        b.ToolTip = name;
        b.SetResourceReference(MinWidthProperty, "Pos.Size.Target");
        b.SetResourceReference(MinHeightProperty, "Pos.Size.Target");
        b.Margin = new Thickness(6, 0, 0, 0);
        return b;
    }
}
