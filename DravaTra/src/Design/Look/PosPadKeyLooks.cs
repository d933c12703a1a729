using Garvora.UI.Input;

namespace DravaTra.Design.Look;

/// <summary>The looks a function pad gives its keys.</summary>
public static class PosPadKeyLooks
{
    /// <summary>The pad's own look of the key <paramref name="commandId"/>; null when the pad sets none for it.</summary>
    public static PosPadKeyLook? KeyLook(this PosFunctionPad pad, string commandId) =>
        pad.Keys.TryGetValue(commandId, out var k) && (k.Label is not null || k.Icon is not null) ? new PosPadKeyLook(k.Label, k.Icon) : null;
}
