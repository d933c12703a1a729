namespace DravaTra.Design.Model;

/// <summary>How a design is resolved for a screen: the form factor whose part is read, and whether the function pad is drawn.</summary>
public sealed record PosScreenDesignOptions
{
    public string? FormFactor { get; init; }
    public bool FunctionPad { get; init; }
}
