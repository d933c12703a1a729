using DravaTra.Design.Model;
using Garvora.UI.Services;

namespace DravaTra.Design.Look;

/// <summary>Turning a design's custom buttons into actions the sale screen runs and draws.</summary>
public static class PosCustomButtonActions
{
    /// <summary>
    /// The action of button <paramref name="id"/>: null when the design has no such usable button or when its target
    /// is gone (the kind's targets are known and the id is not among them). A link is always usable.
    /// </summary>
    public static PosCustomButtonAction? ActionOf(PosScreenDesign design, string id, PosButtonTargets? targets, string? businessType)
    {
        if (design.Button(id) is not { } b) return null;
        var kind = b.Kind switch
        {
            "dish" => PosButtonActionKind.Dish,
            "category" => PosButtonActionKind.Category,
            "quickSet" => PosButtonActionKind.QuickSet,
            "link" => PosButtonActionKind.Link,
            _ => (PosButtonActionKind?)null,
        };
        if (kind is null) return null;
        var target = targets?.Of(b.Kind, b.Ref);
        if (target is null && targets?.Knows(b.Kind) == true) return null;
        var title = target?.Title is { Length: > 0 } t ? t : b.Label ?? b.Ref;
        var icon = b.Icon ?? (kind == PosButtonActionKind.Dish ? ItemIcon(businessType) : PosDesignCatalog.CustomButtonIcon(b.Kind));
        return new PosCustomButtonAction(id, kind.Value, b.Ref, b.Label ?? title, icon, title, target?.Offerable ?? true);
    }

    /// <summary>The face of a custom button in a zone: the design's size for it, its own label and icon, the target's title as the name.</summary>
    public static PosCommandFace Face(PosScreenDesign design, PosCustomButtonAction action, string zone, PosLookInput input)
    {
        var size = design.Look(action.Id)?.Size;
        return PosCommandLook.FaceOf(action.Label == action.AccessibleName ? null : action.Label, action.Icon, size, false, action.AccessibleName, input);
    }

    /// <summary>The icon a dish button shows by default, after the kind of business.</summary>
    public static string ItemIcon(string? businessType) => (businessType ?? "").ToLowerInvariant() switch
    {
        "cafe" or "coffee" or "coffeeshop" or "bakery" => "coffee",
        "pizza" or "pizzeria" => "pizza",
        "bar" or "pub" => "wine",
        "retail" or "shop" or "store" => "shopping-bag",
        _ => "utensils",
    };
}
