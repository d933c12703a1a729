namespace DravaTra.Print;

/// <summary>The choices of the newer document settings: alignments, codes and their bounds, kitchen ticket options, paper cut, pay methods.</summary>
public sealed record PrintDocsV2Catalog(
    IReadOnlyList<string> Align, IReadOnlyList<string> CodeKind, IReadOnlyList<string> CodeSize,
    int CodeValueChars, int CodeCaptionChars, int CodesMax,
    IReadOnlyList<string> KitchenSort, IReadOnlyList<string> KitchenSplit, IReadOnlyList<string> KitchenChanges,
    IReadOnlyList<string> KitchenModifiers, IReadOnlyList<string> Cut, IReadOnlyList<string> PayMethods);
