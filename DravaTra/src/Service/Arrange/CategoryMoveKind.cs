namespace DravaTra.Service.Arrange;

/// <summary>How a category moves among its siblings.</summary>
public enum CategoryMoveKind
{
    /// <summary>One place earlier.</summary>
    Up,
    /// <summary>One place later.</summary>
    Down,
    /// <summary>To the first place.</summary>
    Top,
    /// <summary>To the end, where categories without a place of their own stand.</summary>
    Reset,
    /// <summary>To the given index.</summary>
    Set,
    /// <summary>Dropped at the given index.</summary>
    Here,
    MoveUp = Up,
    MoveDown = Down,
}
