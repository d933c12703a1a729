namespace DravaTra.App.Session;

/// <summary>
/// Sheet print page: the page size with its width and height in millimetres, the margins,
/// whether the logo and the requisites print, and the sheet kind.
/// </summary>
public sealed record SheetPage(
    string Size, int WidthMm, int HeightMm,
    int Top, int Right, int Bottom, int Left,
    bool Logo, bool Requisites, string SheetKind);
