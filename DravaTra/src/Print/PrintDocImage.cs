namespace DravaTra.Print;

/// <summary>An image a document prints, from the view file's image library: PNG as base64 and its size; null data when the reference is unknown.</summary>
public sealed record PrintDocImage(string Reference, string? Png, int? Width, int? Height)
{
    public bool Found => Png is not null;
}
