using System.Collections.Generic;

namespace DravaTra.App.Design.Library;

/// <summary>The four customer-board reference columns.</summary>
public sealed record PosDesignCbRefs(
    IReadOnlyList<PosDesignCbRef> Dish,
    IReadOnlyList<PosDesignCbRef> Category,
    IReadOnlyList<PosDesignCbRef> QuickSet,
    IReadOnlyList<PosDesignCbRef> Link,
    bool LinkFailed = false)
{
    /// <summary>The four empty columns — the pre-load / failure state.</summary>
    public static PosDesignCbRefs Empty { get; } = new(
        System.Array.Empty<PosDesignCbRef>(),
        System.Array.Empty<PosDesignCbRef>(),
        System.Array.Empty<PosDesignCbRef>(),
        System.Array.Empty<PosDesignCbRef>());

    /// <summary>Pick-list rows for a ref kind (<c>dish</c>/<c>category</c>/
    /// <c>quickSet</c>/<c>link</c>) — empty for any other kind.</summary>
    public IReadOnlyList<PosDesignCbRef> Of(string kind) => kind switch
    {
        "dish" => Dish,
        "category" => Category,
        "quickSet" => QuickSet,
        "link" => Link,
        _ => System.Array.Empty<PosDesignCbRef>(),
    };
}
