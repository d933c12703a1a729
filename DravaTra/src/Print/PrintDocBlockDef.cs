namespace DravaTra.Print;

/// <summary>A switchable block of a document (logo, table, waiter…) and whether it prints by default.</summary>
public sealed record PrintDocBlockDef(string Id, PrintDocText Title, bool Default = true);
