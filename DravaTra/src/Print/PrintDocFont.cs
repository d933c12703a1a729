namespace DravaTra.Print;

/// <summary>The parts of a document whose font size can be set apart from the rest.</summary>
public static class PrintDocFont
{
    public static readonly IReadOnlyList<string> PartNames = ["header", "items", "totals", "footer"];
}
