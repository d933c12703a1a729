/*
 * Immutable node with id, role, depth and bounds; Label and Scroll default to null, Deny and
 * Private to false.
 */
namespace Garvora.RemoteSession.Contract;
public sealed record UiNode(string Id, string Role, int Depth, Box Bounds, string Label = null, bool Deny = false, bool Private = false, string Scroll = null);
