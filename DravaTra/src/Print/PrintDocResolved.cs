namespace DravaTra.Print;

/// <summary>A document resolved over its levels: the settings in force and, per dotted setting path, the level it came from (<c>default</c>, <c>master</c>, <c>workspace</c>, <c>page</c>, <c>station</c>, <c>oneTime</c>).</summary>
public sealed record PrintDocResolved(string Kind, PrintDocEffective Effective, IReadOnlyDictionary<string, string>? Provenance);
