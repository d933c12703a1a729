using System.Text.Json.Nodes;
using DravaTra.Design.Model;

namespace DravaTra.Design.Look;

/// <summary>The look of a design's list on a platform.</summary>
public static class PosListViews
{
    /// <summary>
    /// The list <paramref name="listId"/> as <paramref name="design"/> sets it: the views this screen draws
    /// (<paramref name="planned"/>; in design mode every view of the list, so a choice can be previewed), the row height
    /// its density gives on this screen (never below the finger floor with touch); null for an unknown list.
    /// </summary>
    public static PosListLook? Of(PosScreenDesign design, string listId, string platform, PosLookInput input, bool designMode,
        IReadOnlyCollection<string>? planned)
    {
        var saved = design.Design["lists"]?[listId] as JsonObject;
        if (PosScreenLists.List(listId) is not { } list
            || PosScreenLists.Resolve(listId, saved, platform, designMode ? null : planned) is not { } resolved) return null;
        var normal = input.Touch ? 48d : 36d;
        var height = resolved.Density switch { "compact" => normal * 0.75, "comfortable" => normal * 1.25, _ => normal };
        if (input.Touch) height = Math.Max(height, input.Floor(false));
        var columns = resolved.Fields.Select(f => new PosListLook.Column(f, list.Fields.Any(d => d.Id == f && d.Required))).ToList();
        return new PosListLook(resolved.View, columns, resolved.Sort, resolved.Density, Math.Round(height), saved is null);
    }
}
