/*
 * Immutable modifier record; Children nests further modifiers into a tree.
 */
using System.Collections.Generic;

namespace DravaTra.Paper;

public sealed record SnapshotModifier(
    string Name,
    double Qty,
    string Kind,
    string Prefix,
    IReadOnlyList<SnapshotModifier> Children);
