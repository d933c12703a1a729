namespace DravaTra.Print;

/// <summary>An extra block of the newer document layout; a null <paramref name="Default"/> lets the setting stay unset (the printer decides).</summary>
public sealed record PrintDocV2BlockDef(string Id, bool? Default);
