namespace DravaTra.Display;

/// <summary>
/// The idle screen's media ready on disk: the slides and their interval, the video and its poster, the logo; and the
/// mode still shown while a new one is being fetched (null: none held).
/// </summary>
public sealed record CustomerScreenIdleShown(IReadOnlyList<string> Slides, int IntervalSec, string? Video, string? Poster, string? Logo,
    string? HeldMode)
{
    public static CustomerScreenIdleShown None { get; } = new([], 8, null, null, null, null);
}
