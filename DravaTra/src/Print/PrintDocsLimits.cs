namespace DravaTra.Print;

/// <summary>Bounds of document settings: copies and the length of a header or footer text.</summary>
public sealed record PrintDocsLimits(int CopiesMin, int CopiesMax, int TextChars);
