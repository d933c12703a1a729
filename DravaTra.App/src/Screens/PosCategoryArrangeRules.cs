using Garvora.Orders.Hall;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Host;
using DravaTra.Service.Arrange;

namespace DravaTra.App.Screens;

/// <summary>
/// Pure taking rules for category arrangement: apply user layers to a taking
/// snapshot, check a drag target's sibling group and pick the target's slot
/// inside the dragged sibling group.
/// </summary>
public static class PosCategoryArrangeRules
{
    /// <summary>
    /// Applies every user layer to the tree and re-flattens Categories /
    /// CategoryNodes so every projection (carousel, services, groups) follows
    /// one order. No-op without layers or categories.
    /// </summary>
    public static TakingUi Order(
        TakingUi ui,
        IReadOnlyList<IReadOnlyDictionary<string, IReadOnlyList<string>>> layers)
    {
        // Returns the same instance when no layer is set or there is nothing to order, so callers
        // can compare by reference to detect "no change".
        if (!PosCategoryOrder.AnyLayer(layers) || ui.Categories.Count == 0)
        {
            return ui;
        }
        // The tree comes from CategoryNodes when there are any, otherwise from the flat Categories
        // list.
        CategoryTreeIndex tree = CategoryTree.BuildIndex(
            ui.CategoryNodes.Count > 0 ? ui.CategoryNodes : ui.Categories);
        CategoryTreeIndex arranged = PosCategoryOrder.ApplyToIndex(tree, layers);
        // ApplyToIndex handing back the same index means no layer moved anything, so the snapshot
        // is returned untouched.
        if (!ReferenceEquals(arranged, tree))
        {
            IReadOnlyList<string> pre = PosCategoryOrder.Preorder(arranged);
            IReadOnlyList<CdnCategory> catNodes = PosCategoryOrder.Sort(
                ui.Categories, c => c.Id, pre);
            // An empty CategoryNodes list stays as it is instead of being sorted.
            IReadOnlyList<CdnCategory> navNodes = ui.CategoryNodes.Count > 0
                ? PosCategoryOrder.Sort(ui.CategoryNodes, c => c.Id, pre)
                : ui.CategoryNodes;
            // Only a list whose order actually changed is replaced. If neither changed, the
            // original snapshot is returned rather than a copy.
            bool catSame = catNodes.SequenceEqual(ui.Categories);
            bool navSame = navNodes.SequenceEqual(ui.CategoryNodes);
            if (!catSame || !navSame)
            {
                return ui with
                {
                    Categories = catSame ? ui.Categories : catNodes,
                    CategoryNodes = navSame ? ui.CategoryNodes : navNodes,
                };
            }
        }
        return ui;
    }

    /// <summary>
    /// Ids of the siblings inside <paramref name="parent"/>'s group — every
    /// parent's children, not only top-level: deeper categories drag inside
    /// their own subtree as well.
    /// </summary>
    public static IReadOnlyList<string> Siblings(TakingMenuArea area, string parent)
    {
        List<string> slots = new();
        slots.AddRange(area.Nav.Children(parent).Select(c => c.Id));
        return slots;
    }

    /// <summary>
    /// Index the dragged slot should move to when it hovers over
    /// <paramref name="target"/> — only inside the same sibling group. Null
    /// = no move (different group, target is the slot itself, or the layout
    /// is unknown).
    /// </summary>
    public static int? PlaceAt(TakingMenuArea area, string picked, string target)
    {
        if (picked == target)
        {
            return null;
        }
        string parent = area.Tree.ParentOrRoot(picked);
        // Moves are limited to one sibling group. A target under a different parent gives null.
        if (area.Tree.ParentOrRoot(target) != parent)
        {
            return null;
        }
        IReadOnlyList<string> siblings = Siblings(area, parent);
        int slot = -1;
        for (int i = 0; i < siblings.Count; i++)
        {
            if (siblings[i] == target)
            {
                slot = i;
                break;
            }
        }
        // Null also when the target is not in the parent's child list, or when the picked id is
        // not among those children.
        return slot >= 0 && siblings.Contains(picked) ? slot : null;
    }

    /// <summary>Change key of the active layer set.</summary>
    public static string Key(
        IReadOnlyList<IReadOnlyDictionary<string, IReadOnlyList<string>>> layers)
    {
        // Layers are joined with "|", entries with ";" and ids with ",". For example, layers
        // [{a:[x,y]}] and [{b:[z]}] give "a:x,y|b:z". Entry order follows each dictionary's
        // enumeration order.
        return string.Join("|", layers.Select(l => string.Join(";", l.Select(kv =>
            kv.Key + ":" + string.Join(",", kv.Value)))));
    }
}
