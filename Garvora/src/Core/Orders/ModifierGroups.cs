namespace Garvora.Core.Orders;

/// <summary>How many picks a modifier group takes; <see cref="Max"/> null means no cap.</summary>
public readonly record struct ModifierBounds(int Min, int? Max);

/// <summary>
/// The rules of modifier groups: bounds, picking, prefixes and price. Picks are kept per group
/// id as option ids; prefixes per <see cref="Key"/> of group and option. A pick whose prefix is
/// "no" removes the option: it costs nothing and does not count toward the bounds.
/// </summary>
public static class ModifierGroups
{
    /// <summary>A prefix a picked option may carry ("no", "light", "extra", ...) and its price multiplier.</summary>
    public sealed record PrefixRule(string Code, double Multiplier = 1);

    public const string No = "no";

    /// <summary>The bounds of <paramref name="g"/>: a required group needs at least one; a cap below the minimum is raised to it.</summary>
    public static ModifierBounds BoundsOf(CdnModifierGroup g)
    {
        var min = Math.Max(Math.Max(0, g.Min), g.Required ? 1 : 0);
        int? max = g.Max > 0 ? Math.Max(g.Max, min) : null;
        return new ModifierBounds(min, max);
    }

    public static int FreeCount(CdnModifierGroup g) => Math.Max(0, g.Free);

    /// <summary>The group's prefixes with a code, first of each code kept; "no" always costs nothing.</summary>
    public static IReadOnlyList<PrefixRule> PrefixRules(CdnModifierGroup g) =>
        [.. g.Prefixes.Where(r => !string.IsNullOrWhiteSpace(r.Code))
            .Select(r => r with { Code = r.Code.Trim().ToLowerInvariant(), Multiplier = r.Code.Trim().Equals(No, StringComparison.OrdinalIgnoreCase) ? 0 : Math.Max(0, r.Multiplier) })
            .DistinctBy(r => r.Code)];

    public static string Key(string groupId, string optionId) => groupId + ":" + optionId;

    /// <summary>The options each group starts with (those marked default, up to the cap); groups without any are left out.</summary>
    public static IEnumerable<(string Id, IReadOnlyList<string> Defaults)> Defaults(IEnumerable<CdnModifierGroup> groups) =>
        DefaultsWhere(groups, _ => true);

    internal static IEnumerable<(string Id, IReadOnlyList<string> Defaults)> DefaultsWhere(
        IEnumerable<CdnModifierGroup> groups, Func<CdnModifierOption, bool> allowed)
    {
        foreach (var g in groups)
        {
            var picks = g.Options.Where(o => o.IsDefault && !string.IsNullOrEmpty(o.Id) && allowed(o))
                .Select(o => o.Id).Distinct().Take(BoundsOf(g).Max ?? int.MaxValue).ToList();
            if (picks.Count > 0) yield return (g.Id, picks);
        }
    }

    /// <summary>
    /// Clicking <paramref name="optionId"/>: a picked option is dropped (except the only pick of a
    /// required single-pick group, which stays, as a radio does); a single-pick group replaces its
    /// pick; a full group refuses one more. Ids the group does not have change nothing.
    /// </summary>
    public static IReadOnlyList<string> Toggle(CdnModifierGroup g, IReadOnlyList<string> current, string optionId,
        IReadOnlyDictionary<string, string> prefixes)
    {
        if (!g.Options.Any(o => o.Id == optionId)) return current;
        var b = BoundsOf(g);
        if (current.Contains(optionId))
            return b.Max == 1 && b.Min >= 1 ? current : [.. current.Where(id => id != optionId)];
        if (b.Max == 1) return [optionId];
        return b.Max is { } max && Counted(g.Id, current, prefixes) >= max ? current : [.. current, optionId];
    }

    /// <summary>Sets <paramref name="code"/> on the picked option, or clears it when it is already set.</summary>
    public static IReadOnlyDictionary<string, string> TogglePrefix(IReadOnlyDictionary<string, string> prefixes,
        string groupId, string optionId, string code)
    {
        var next = new Dictionary<string, string>(prefixes, StringComparer.Ordinal);
        var key = Key(groupId, optionId);
        if (next.TryGetValue(key, out var was) && was == code) next.Remove(key);
        else next[key] = code;
        return next;
    }

    /// <summary>
    /// The ids of the groups that hold the sale: fewer counted picks than the minimum, more than
    /// the cap, or a picked option that is on the stop list now.
    /// </summary>
    public static IReadOnlyList<string> Validate(IEnumerable<CdnModifierGroup> groups,
        IReadOnlyDictionary<string, IReadOnlyList<string>> picks, IReadOnlyDictionary<string, string> prefixes)
    {
        var now = DateTimeOffset.UtcNow;
        var bad = new List<string>();
        foreach (var g in groups)
        {
            var mine = Known(g, picks.GetValueOrDefault(g.Id));
            var n = Counted(g.Id, mine, prefixes);
            var b = BoundsOf(g);
            var dead = g.Options.Any(o => mine.Contains(o.Id) && prefixes.GetValueOrDefault(Key(g.Id, o.Id)) != No
                && StoppedAt(o, now));
            if (n < b.Min || n > b.Max || dead) bad.Add(g.Id);
        }
        return bad;
    }

    /// <summary>
    /// What the picks add to the unit price. Each counted pick costs its price times its prefix
    /// multiplier; the group's first free picks cost only the part of the multiplier above 1.
    /// </summary>
    public static double Price(IEnumerable<CdnModifierGroup> groups,
        IReadOnlyDictionary<string, IReadOnlyList<string>> picks, IReadOnlyDictionary<string, string> prefixes)
    {
        double sum = 0;
        foreach (var g in groups)
        {
            var rules = PrefixRules(g);
            var free = FreeCount(g);
            foreach (var id in Known(g, picks.GetValueOrDefault(g.Id)))
            {
                var code = prefixes.GetValueOrDefault(Key(g.Id, id));
                if (code == No) continue;
                var m = code is null ? 1 : rules.FirstOrDefault(r => r.Code == code)?.Multiplier ?? 1;
                var price = g.Options.First(o => o.Id == id).Price;
                sum += free-- > 0 ? price * Math.Max(0, m - 1) : price * m;
            }
        }
        return sum;
    }

    /// <summary>The picks without blank ids, repeats or empty groups.</summary>
    public static IReadOnlyDictionary<string, IReadOnlyList<string>> Compact(IReadOnlyDictionary<string, IReadOnlyList<string>> picks)
    {
        var res = new Dictionary<string, IReadOnlyList<string>>(StringComparer.Ordinal);
        foreach (var (g, ids) in picks)
        {
            var kept = ids.Where(id => !string.IsNullOrWhiteSpace(id)).Distinct(StringComparer.Ordinal).ToList();
            if (!string.IsNullOrWhiteSpace(g) && kept.Count > 0) res[g] = kept;
        }
        return res;
    }

    /// <summary>The prefixes of picked options only, and only codes their group offers.</summary>
    public static IReadOnlyDictionary<string, string> CompactPrefixes(IEnumerable<CdnModifierGroup> groups,
        IReadOnlyDictionary<string, IReadOnlyList<string>> picks, IReadOnlyDictionary<string, string> prefixes)
    {
        var res = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var g in groups)
        {
            var codes = PrefixRules(g).Select(r => r.Code).ToHashSet(StringComparer.Ordinal);
            foreach (var id in Known(g, picks.GetValueOrDefault(g.Id)))
                if (prefixes.TryGetValue(Key(g.Id, id), out var code) && codes.Contains(code))
                    res[Key(g.Id, id)] = code;
        }
        return res;
    }

    /// <summary>On the stop list at <paramref name="now"/>: stopped with no end, or with an end still ahead.</summary>
    internal static bool StoppedAt(IStopListed o, DateTimeOffset now) =>
        o.Stopped && (o.StoppedUntil is not { } until || until > now);

    private static IReadOnlyList<string> Known(CdnModifierGroup g, IReadOnlyList<string>? ids) =>
        ids is null ? [] : [.. ids.Distinct(StringComparer.Ordinal).Where(id => g.Options.Any(o => o.Id == id))];

    private static int Counted(string groupId, IEnumerable<string> ids, IReadOnlyDictionary<string, string> prefixes) =>
        ids.Count(id => prefixes.GetValueOrDefault(Key(groupId, id)) != No);
}
