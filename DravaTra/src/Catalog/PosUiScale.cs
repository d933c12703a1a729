namespace DravaTra.Catalog;

/// <summary>The interface size: normal or larger.</summary>
public enum PosUiScale
{
    Md,
    Lg,

    /// <summary>The theme's name for <see cref="Lg"/>.</summary>
    Large = Lg,
}
