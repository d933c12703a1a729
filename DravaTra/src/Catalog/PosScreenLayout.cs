using System.Text.Json.Nodes;

namespace DravaTra.Catalog;

/// <summary>A screen layout: the base part and the parts some form factors override it with.</summary>
public sealed record PosScreenLayout(PosScreenLayoutPart Base, IReadOnlyDictionary<PosFormFactor, PosScreenLayoutPart> Forms)
{
    /// <summary>Reads a layout node (<c>{v, base, forms: {phone|touch|desktop: part}}</c>); null when the sanitizer rejects it.</summary>
    public static PosScreenLayout? Of(JsonNode? node)
    {
        if (PosDesignLayout.SanitizeLayout(node) is not { } layout) return null;
        var forms = new Dictionary<PosFormFactor, PosScreenLayoutPart>();
        if (layout["forms"] is JsonObject f)
            foreach (var (id, part) in f)
                if (PosFormFactors.Parse(id) is { } ff && part is JsonObject p) forms[ff] = PosScreenLayoutPart.Of(p);
        return new PosScreenLayout(PosScreenLayoutPart.Of(layout["base"] as JsonObject), forms);
    }
}
