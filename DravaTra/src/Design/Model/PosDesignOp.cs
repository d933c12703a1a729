using System.Text.Json.Nodes;

namespace DravaTra.Design.Model;

/// <summary>The design operations as the documents carry them: one JSON object per step, applied by <see cref="PosDesignOps"/>.</summary>
public static class PosDesignOp
{
    /// <summary>Shows an element in a zone, at <paramref name="index"/> or at its end.</summary>
    public static JsonObject Add(string id, string zone, int? index = null) => With(new() { ["op"] = "add", ["id"] = id, ["zone"] = zone }, index);

    /// <summary>Moves an element to a zone, at <paramref name="index"/> (counted without it) or at its end.</summary>
    public static JsonObject Move(string id, string zone, int? index = null) => With(new() { ["op"] = "move", ["id"] = id, ["zone"] = zone }, index);

    public static JsonObject Hide(string id) => new() { ["op"] = "hide", ["id"] = id };

    /// <summary>Puts an element on the function pad's key <paramref name="index"/>: a taken key swaps, past the end appends.</summary>
    public static JsonObject PadAssign(string id, int index) => new() { ["op"] = "padAssign", ["id"] = id, ["index"] = index };

    public static JsonObject Resize(string id, string size) => new() { ["op"] = "resize", ["id"] = id, ["size"] = size };

    /// <summary>Sets a button's icon; null restores today's.</summary>
    public static JsonObject SetIcon(string id, string? icon) => new() { ["op"] = "setIcon", ["id"] = id, ["icon"] = icon };

    /// <summary>Sets a button's label; null restores today's.</summary>
    public static JsonObject SetLabel(string id, string? label) => new() { ["op"] = "setLabel", ["id"] = id, ["label"] = label };

    /// <summary>Makes a pad key one or two columns wide.</summary>
    public static JsonObject SetPadSpan(string id, int span) => new() { ["op"] = "setPadSpan", ["id"] = id, ["span"] = span };

    public static JsonObject RemoveButton(string id) => new() { ["op"] = "removeButton", ["id"] = id };

    /// <summary>The order of a category's children (<paramref name="parent"/>) on the catalogue.</summary>
    public static JsonObject SetCategoryOrder(string parent, IEnumerable<string> ids) =>
        new() { ["op"] = "setCategoryOrder", ["parent"] = parent, ["ids"] = PosDesignJson.Array(ids) };

    /// <summary>The customer screen's settings of this workspace; null returns it to the site's.</summary>
    public static JsonObject SetCustomerScreen(JsonObject? customerScreen) =>
        new() { ["op"] = "setCustomerScreen", ["customerScreen"] = customerScreen?.DeepClone() };

    private static JsonObject With(JsonObject op, int? index)
    {
        if (index is { } i) op["index"] = i;
        return op;
    }
}
