namespace DravaTra.Catalog;

/// <summary>The room class of the taking screen: wide (ticket beside the menu), medium, narrow (ticket under the menu), too small.</summary>
public enum PosWebLayoutKind
{
    Wide,
    Medium,
    Narrow,
    TooSmall,
}
