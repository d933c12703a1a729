namespace DravaTra.Service.QuickMenu;

/// <summary>Why a quick tile was not saved.</summary>
public enum PosQuickTileSaveResult
{
    /// <summary>The picked tab already holds its most tiles.</summary>
    TabFull,
    /// <summary>The location already has its most tiles.</summary>
    TotalLimit,
    /// <summary>The tile's name is longer than allowed.</summary>
    NameTooLong,
}
