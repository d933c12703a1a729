namespace Garvora.Core.Signal;

/// <summary>A payment posted to a hotel folio.</summary>
public sealed record PosFolioLine(string Id, double Amount);
