using Garvora.UI.Services;

namespace DravaTra.Design.Look;

/// <summary>What custom buttons can point at now, per kind (<c>dish</c>, <c>category</c>, <c>quickSet</c>): id → live title and whether it can be offered.</summary>
public sealed class PosButtonTargets(IReadOnlyDictionary<string, IReadOnlyDictionary<string, PosButtonTarget>> targets)
{
    /// <summary>The target of a reference; null when its kind is not listed or the id is unknown.</summary>
    public PosButtonTarget? Of(string kind, string id) => targets.GetValueOrDefault(kind)?.GetValueOrDefault(id);

    /// <summary>Whether the targets of a kind are known (a link's are not).</summary>
    public bool Knows(string kind) => targets.ContainsKey(kind);

    /// <summary>The ids each listed kind has, to check stored references against.</summary>
    public IReadOnlyDictionary<string, IReadOnlySet<string>> ToRefs() =>
        targets.ToDictionary(t => t.Key, t => (IReadOnlySet<string>)t.Value.Keys.ToHashSet(StringComparer.Ordinal), StringComparer.Ordinal);
}
