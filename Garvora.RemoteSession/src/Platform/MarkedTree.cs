using Garvora.RemoteSession.Contract;

namespace Garvora.RemoteSession.Platform;

/// <summary>
/// A tree source's own reading of what the screen held: the elements PLUS
/// the screen-space rectangles an adapter knows it repainted as noise.
/// <c>Secure</c> says sensitive content shows.
/// </summary>
/// <param name="Screen">
/// The structural screen name the host positioned on.
/// </param>
/// <param name="Focus">
/// The label of the focused element the host named, if any.
/// </param>
/// <param name="AtRoot">
/// True on the launcher / nothing-opened state.
/// </param>
internal sealed record MarkedTree(
    IReadOnlyList<UiNode> Nodes,
    IReadOnlyList<UiNode> Raw,
    IReadOnlyList<Box> Masks,
    string? Screen,
    string? Focus,
    bool AtRoot,
    bool Secure);
