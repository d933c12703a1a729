namespace DravaTra.Print;

/// <summary>The register's paper for documents: tape width in millimetres (null: the printer's) and characters per line (null: from the width).</summary>
public sealed record PrintDocsPaper(int? Width, int? Columns);
