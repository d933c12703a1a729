namespace DravaTra.Catalog;

/// <summary>How the cashier walks the menu categories: a strip of chips, a drill-down into subcategories or a side tree.</summary>
public enum PosCategoryNavMode
{
    Strip,
    Drilldown,
    Tree,

    /// <summary>The device menu's name for <see cref="Drilldown"/>.</summary>
    Drill = Drilldown,
}
