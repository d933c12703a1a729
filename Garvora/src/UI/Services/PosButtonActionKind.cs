namespace Garvora.UI.Services;

/// <summary>What a custom button does: add a dish, open a category, add a quick-set tile, or open a web link.</summary>
public enum PosButtonActionKind
{
    Dish,
    Category,
    QuickSet,
    Link,
}
