using System.Text.Json.Nodes;

namespace DravaTra.Print;

/// <summary>
/// A cashier's change to document settings, by path under <c>printDocs</c> with segments joined by <c>/</c> (kinds hold
/// dots: <c>printDocs/master/pos.precheck/copies</c>): the new values (null removes) and the values seen when the change
/// was made, so two devices' edits merge path by path and a path another device changed meanwhile is a conflict.
/// </summary>
public sealed record PrintDocsEdit(JsonObject Set, JsonObject Base)
{
    public bool IsValid() =>
        Set.Count > 0 && Set.All(p => p.Key.StartsWith("printDocs/", StringComparison.Ordinal) && !p.Key.Split('/').Any(s => s.Length == 0));

    /// <summary>The value at <paramref name="path"/> in <paramref name="file"/>; null when absent.</summary>
    public static JsonNode? At(JsonObject file, string path)
    {
        JsonNode? n = file;
        foreach (var seg in path.Split('/')) n = (n as JsonObject)?[seg];
        return n;
    }

    /// <summary>Writes every value of the edit into <paramref name="file"/>, creating objects on the way; a null removes.</summary>
    public void ApplyTo(JsonObject file)
    {
        foreach (var (path, value) in Set)
        {
            var segs = path.Split('/');
            var o = file;
            foreach (var seg in segs[..^1])
            {
                if (o[seg] is not JsonObject next) o[seg] = next = new JsonObject();
                o = next;
            }
            if (value is null) o.Remove(segs[^1]);
            else o[segs[^1]] = value.DeepClone();
        }
    }
}
