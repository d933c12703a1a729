using System;
using System.Collections.Generic;
using System.Linq;

namespace DravaTra.App.Design.Commands;

/// <summary>An icon name with extra words it can be found by.</summary>
public sealed record PosDesignIconEntry(string Name, string Words);

/// <summary>The search behind the icon picker: matches names and their search words.</summary>
public static class PosDesignIconSearch
{
    /// <summary>All names when the query is empty; otherwise the names in which every word of the
    /// query appears — case-exact in the name, any case in the words — with names that start with
    /// the first word first.</summary>
    public static IReadOnlyList<string> Find(string query, IEnumerable<PosDesignIconEntry> all)
    {
        var all2 = all.ToList();
        // The query is lowercased, so the ordinal name match only finds lowercase runs in a name.
        // Search words match in any case.
        var q = (query ?? "").Trim().ToLowerInvariant();
        if (q.Length == 0)
        {
            return [.. all2.Select(e => e.Name)];
        }
        // A null separator splits on any whitespace.
        var words = q.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
        // OrderBy is stable, so names keep their input order within each group.
        return [.. all2
            .Where(e => words.All(w => e.Name.Contains(w, StringComparison.Ordinal) ||
                e.Words.Contains(w, StringComparison.OrdinalIgnoreCase)))
            .OrderBy(e => e.Name.StartsWith(words[0], StringComparison.Ordinal) ? 0 : 1)
            .Select(e => e.Name)];
    }
}
