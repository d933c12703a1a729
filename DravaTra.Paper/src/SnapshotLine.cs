/*
 * Immutable record for one line: name, quantity, unit, weight, variant, modifiers, note, course,
 * total.
 */
using System.Collections.Generic;

namespace DravaTra.Paper;

public sealed record SnapshotLine(
    string LineId,
    string Name,
    double Qty,
    string Unit,
    double? WeightGrams,
    IReadOnlyList<string> Variant,
    IReadOnlyList<SnapshotModifier> Modifiers,
    string Note,
    int? Course,
    long? TotalMinor);
