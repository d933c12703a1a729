using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using DravaTra.App.Screens;
using DravaTra.Design.Look;
using DravaTra.Design.Model;
using DravaTra.Icons;

namespace DravaTra.App.Design.ServiceWindows;

/// <summary>Один срез макета для панели отдельного окна: разреса id → элемент этой панели,
/// расставляет фиксированные зоны окна, прячет скрытые и выставляет командам лицо из макета.</summary>
internal static class PosWindowArrange
{
    /// <summary>Чертёж окна из открытого ведерка — или <c>null</c> (сырой UI / без макета).</summary>
    internal static PosWindowPlan? PlanOf(PosShell shell, string window)
        => shell.TakingView?.WindowPlan(window);

    /// <summary>Id элемента макета по id определения — по <c>AutomationProperties.AutomationId</c>
    /// на самой кнопке или на обёртке, в которую шаблон окна заворачивает <c>Command</c>
    /// (баннер обновления — <c>Border</c>; цепочку не просто два уровня, поэтому до корня в пять
    /// шагов). Панели и блоки-обёртки идут по своему пути ниже, так что родительскими элементами
    /// id окна их нельзя размножить: скрытый блок спрятался бы вместе с иконкой.</summary>
    internal static string? IdOf(UIElement el)
    {
        // Walks down, not up: through a Decorator's child, a non-Button ContentControl's content,
        // or a panel's only child, for at most five levels. The first AutomationId that the zone
        // rules turn into an element id wins.
        DependencyObject? cur = el;
        for (int step = 0; step < 5 && cur is not null; step++)
        {
            if (cur is UIElement u && PosWindowZoneRules.IdOf(AutomationProperties.GetAutomationId(u)) is { } id)
                return id;

            switch (cur)
            {
                case Decorator d:
                    cur = d.Child;
                    break;
                // The walk stops at a Button, so the button's own content is never searched for an
                // id.
                case ContentControl cc when cc.Content is UIElement inner && cc is not Button:
                    cur = inner;
                    break;
                case Panel { Children.Count: 1 } panel:
                    cur = panel.Children[0];
                    break;
                default:
                    cur = null;
                    break;
            }
        }

        return null;
    }

    /// <summary>
    /// Same five-level walk as IdOf, but it passes through any ContentControl and returns the first
    /// Button found.
    /// </summary>
    private static Button? ButtonOf(UIElement el)
    {
        DependencyObject? cur = el;
        for (int step = 0; step < 5 && cur is not null; step++)
        {
            if (cur is Button btn)
                return btn;
            switch (cur)
            {
                case Decorator d:
                    cur = d.Child;
                    break;
                case ContentControl cc when cc.Content is UIElement inner:
                    cur = inner;
                    break;
                case Panel { Children.Count: 1 } panel:
                    cur = panel.Children[0];
                    break;
                default:
                    cur = null;
                    break;
            }
        }

        return null;
    }

    /// <summary>Переставить детей панели <paramref name="panel"/> в зонный порядок, спрятать
    /// скрытые и выдать видимым свои лица.</summary>
    internal static void Apply(Panel? panel, PosWindowPlan? plan, string zone, PosShell? shell)
    {
        if (panel is null || plan is null || panel.Children.Count == 0)
            return;

        var items = panel.Children.Cast<UIElement>().ToList();
        // Has one entry per child at the same index as items. It holds the element id only when
        // the catalog places that element in this zone, and null otherwise.
        var forest = items.Select(c => IdOf(c) is { } id && Belongs(id, zone) ? id : null).ToList();
        // When no child belongs to the zone, the panel is left as it is, with no reordering,
        // hiding or faces.
        if (forest.All(p => p is null))
            return;

        if (plan.Arranged)
        {
            // Both results are indexes into items. change is the new child order and hide lists
            // the children to collapse.
            var (change, hide) = PosWindowZoneRules.Arrange(forest, plan.Order(zone), plan.Hidden);
            // When change is the identity order (for example [0,1,2]), the children are not
            // cleared and re-added.
            if (!change.Select((ix, n) => ix == n).All(x => x))
            {
                panel.Children.Clear();
                foreach (var ix in change)
                    panel.Children.Add(items[ix]);
            }

            // The hide indexes still point at items, which keeps the original order, so they stay
            // valid after the reorder.
            foreach (var ix in hide)
                items[ix].Visibility = Visibility.Collapsed;
        }

        // Faces are applied even when the plan is not Arranged. Indexing items keeps forest[i]
        // matched to its element after a reorder.
        if (plan.Looks is not null && shell is not null)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (forest[i] is not { } id)
                    continue;
                var btn = ButtonOf(items[i]);
                if (btn is not null)
                    Face(btn, id, zone, plan, shell);
            }
        }
    }

    /// <summary>Выдать лица и спрятать скрытые в плоском перечне (правка меню): каждый элемент
    /// отвечает за себя, родительских групп здесь нет.</summary>
    internal static void Face(System.Collections.Generic.IEnumerable<UIElement> items, PosWindowPlan? plan,
        string zone, PosShell? shell)
    {
        if (plan?.Looks is null || shell is null)
            return;
        foreach (var item in items)
        {
            // Unlike Apply, ids here are not filtered by zone membership.
            if (IdOf(item) is not { } id)
                continue;
            var btn = ButtonOf(item);
            if (btn is not null)
                Face(btn, id, zone, plan, shell);
        }
    }

    /// <summary>Спрятать <paramref name="el"/>, если строка его id в чертеже скрыта (и разметка
    /// оператора — это правка): так скрывается блок разом, хоть это и не кнопка с лицом.</summary>
    internal static void HideIfHidden(UIElement? el, PosWindowPlan? plan, string id)
    {
        // Hiding only happens when the plan is Arranged.
        if (el is not null && plan is not null && plan.Arranged && !plan.Shown(id))
            el.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// An id with no catalog definition belongs to no zone.
    /// </summary>
    private static bool Belongs(string id, string zone)
        => PosDesignCatalog.Element(id) is { } def && def.Zones.Contains(zone);

    /// <summary>Вход резолва — как у кассовых, но без витка состояний (у окон их нет).</summary>
    private static PosLookInput Input(PosShell shell)
        => new(
            shell.Window.AppTheme.Touch,
            shell.Session.ScreenDipPerMm,
            shell.Session.ScreenSize.Class,
            shell.Window.AppTheme.Large);

    /// <summary>Выдать кнопке <paramref name="b"/> лицо макета <paramref name="id"/> в зоне <paramref name="zone"/>.</summary>
    private static void Face(Button b, string id, string zone, PosWindowPlan plan, PosShell shell)
    {
        // Only buttons whose content is still a string are restyled, so a button already given a
        // TextBlock, Grid or icon row is skipped on later calls.
        if (b.Content is not string text || plan.Look(id) is null)
            return;
        var (glyph, label) = PosDesignHost.SplitGlyph(text);

        var face = PosCommandLook.Face(plan.Looks, id, zone, label, Input(shell));
        // When the resolved face matches the current label, the button is left untouched.
        if (!PosDesignHost.Changed(face, label))
            return;

        var metrics = face.Metrics;
        // An icon key that does not parse falls back to the text-only branches.
        var icon = face.Icon is { } iconKey && PosIcons.TryParse(iconKey, out var iconName) ? iconName : (PosIconName?)null;

        var lbl = new TextBlock
        {
            Text = face.Label,
            VerticalAlignment = VerticalAlignment.Center,
        };
        if (!metrics.ShowLabel)
        {
            if (icon is { } g)
            {
                // This is 36% of the height with a floor of 12. For example, height 48 gives
                // round(17.28) = 17, and height 30 gives 10.8, which is raised to 12.
                lbl.FontSize = System.Math.Max(12, System.Math.Round(metrics.Height * 0.36));
                var glyphBox = PosActionIcon.Glyph(
                    g,
                    lbl);
                glyphBox.Margin = new Thickness(0);
                lbl.Visibility = Visibility.Collapsed;
                b.Content = new Grid { Children = { lbl, glyphBox } };
            }
            else
            {
                // With no icon, the button shows the glyph split from the text. Without a glyph it
                // shows the first two characters of the label, or fewer if the label is shorter.
                b.Content = new TextBlock
                {
                    Text = glyph ?? face.Label[..System.Math.Min(2, face.Label.Length)],
                    VerticalAlignment = VerticalAlignment.Center,
                };
            }

            b.Padding = new Thickness(0);
            b.HorizontalContentAlignment = HorizontalAlignment.Center;
        }
        else if (icon is { } gi)
        {
            b.Content = PosActionIcon.Row(gi, lbl);
        }
        else
        {
            // No glyph leaves just the label, with no leading space.
            b.Content = (glyph is null ? "" : glyph + " ") + face.Label;
        }

        // When Today is set, the button keeps its existing sizes, padding and font.
        if (!metrics.Today)
        {
            b.MinHeight = metrics.Height;
            b.MinWidth = metrics.MinWidth;
            // A fixed width makes the button square.
            if (metrics.Width is { } w)
                b.Width = b.Height = w;
            if (metrics.PaddingX > 0)
                b.Padding = new Thickness(metrics.PaddingX, 4, metrics.PaddingX, 4);
            // A scale within 0.001 of 1 leaves the font alone. Otherwise the Body font resource is
            // scaled, for example 14 × 1.2 = 16.8, which rounds to 17.
            if (System.Math.Abs(metrics.FontScale - 1) > 0.001
                && b.TryFindResource("Pos.FontSize.Body") is double baseFont)
                b.FontSize = System.Math.Round(baseFont * metrics.FontScale);
        }

        // The accessible name is set on every restyled button.
        AutomationProperties.SetName(b, face.AccessibleName);
        if (face.Tooltip is not null)
            b.ToolTip = face.AccessibleName;
        AutomationProperties.SetItemStatus(b, PosDesignHost.ItemStatus(face, icon is not null, label));
    }
}
