namespace DravaTra.Service.QuickMenu;

/// <summary>Where the quick-menu tab chips stand: nowhere, inside the category strip, or in a row of their own.</summary>
public enum PosQuickChipsPlace
{
    None,
    Strip,
    Row,
}
