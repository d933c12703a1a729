using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using DravaTra.App.Design.Blocks;
using DravaTra.Design.Look;
using DravaTra.Design.Model;

namespace DravaTra.App.Design.Commands;

/// <summary>The Designer's per-button rules: which arrows show which target and whether they do
/// anything, which sizes are allowed, and one <see cref="PosDesignStep"/> per possible action
/// (apply, or the refusal reason). One workspace is the source of truth; every choice is tried on
/// a copy and read back from the model, so nothing is re-implemented here.</summary>
public sealed class PosDesignEditRules(JsonObject workspace, string part, JsonObject? fallback,
    PosDesignContext ctx, PosScreenDesign design, PosScreenDesignOptions? view = null)
{
    readonly JsonObject _workspace = workspace;
    readonly string _part = part;
    readonly JsonObject? _fallback = fallback;
    readonly PosDesignContext _ctx = ctx;
    readonly PosScreenDesign _design = design;
    readonly PosScreenDesignOptions? _view = view;
    string? _sig;

    /// <summary>Zones whose targets are commands rather than sale blocks.</summary>
    public static IReadOnlyList<string> CommandZones { get; } =
        ["menuBar", "menuMore", "ticketBar", "ticketMore", "functionPad"];

    /// <summary>Whether a zone lays its targets out vertically (a menu or a stack).</summary>
    public static bool IsVertical(string zone)
    {
        var render = PosDesignCatalog.Zone(zone)?.Render;
        return render is "menu" or "stack";
    }

    public const string Noop = "noop";
    public const int LabelMax = 16;

    /// <summary>Kebab for identifier-backed ids, identity for custom-button ids.</summary>
    public static string Kebab(string id) => PosCustomButtons.IsId(id)
        ? id
        : string.Concat(id.Select((ch, i) => char.IsUpper(ch)
            ? (i > 0 ? "-" : "") + char.ToLower(ch, CultureInfo.InvariantCulture)
            : ch.ToString()));

    public PosScreenDesign Design => _design;

    /// <summary>The look for one target as written in the workspace; null when the target has
    /// none.</summary>
    public JsonNode? RawLook(string id)
    {
        // This reads the workspace, not the resolved design. A missing level anywhere gives null.
        var look = (_workspace["design"] as JsonObject)?["parts"]
            is JsonObject parts && parts[_part] is JsonObject p
            && p["looks"] is JsonObject looks ? looks[id] as JsonNode : null;
        return look;
    }

    /// <summary>"noop" when the apply changes nothing (a redundant choice), null on a real change,
    /// and the refusal code otherwise.</summary>
    public string? Try(JsonObject op)
    {
        var result = PosDesignOps.Apply(_workspace, _part, [op], _fallback, _ctx);
        if (result.Error is { } error)
        {
            return error.Code;
        }
        // An unchanged workspace is a no-op without resolving anything. Only a changed workspace
        // pays for the full resolve and signature comparison.
        if (PosDesignJson.Same(result.Workspace, _workspace))
        {
            return Noop;
        }
        // A change the resolved design no longer shows (the drawn result is the same) counts as
        // no change either.
        _sig ??= Signature(_design);
        // The resolved design of the starting workspace never changes, so its signature is
        // computed once and reused by every later try.
        return Signature(PosScreenDesigns.Resolve(result.Workspace, _fallback, _view)) == _sig
            ? Noop : null;
    }

    /// <summary>Everything the editor draws from: where each target sits, its look, the pad's
    /// overrides, and the pad grid's span policy — tested changes must differ in at least one of
    /// these to count as a change.</summary>
    static string Signature(PosScreenDesign d)
    {
        var b = new System.Text.StringBuilder();
        // Zones are sorted ordinally so the signature does not depend on dictionary order.
        foreach (var zone in d.Zones.Keys.Order(StringComparer.Ordinal))
        {
            b.Append(zone).Append(':').AppendJoin(',', d.Order(zone)).Append(';');
        }
        b.Append("h:").AppendJoin(',', d.Hidden.Order(StringComparer.Ordinal)).Append(';');
        foreach (var s in new[] { "looks", "padSpan", "lists", "geometry" })
        {
            // A missing section appends nothing after its colon, which still compares equal to
            // another missing one.
            b.Append(s).Append(':').Append(d.Design[s]?.ToJsonString()).Append(';');
        }
        b.Append("p:").Append(d.Pad?.Pad.ToJsonString()).Append(';');
        b.Append("r:").Append(d.Part?["rowOrder"]?.ToJsonString()).Append(';');
        foreach (var (id, button) in d.Buttons)
        {
            b.Append("b:").Append(id).Append('=').Append(button.Label).Append('|').Append(button.Icon).Append(';');
        }
        return b.ToString();
    }

    /// <summary>
    /// A real change gives a step carrying the op; a no-op gives None (no op, no refusal); any
    /// other code gives a refusal with no op.
    /// </summary>
    PosDesignStep Step(JsonObject op) => Try(op) switch
    {
        null => new(op, null),
        Noop => PosDesignStep.None,
        var error => new(null, error),
    };

    // ----- the arrows -----

    /// <summary>The zone this target currently belongs to (Hidden targets have none).</summary>
    public string? ZoneOf(string id)
    {
        foreach (var (zone, list) in _design.Zones)
        {
            if (list.Contains(id))
            {
                return zone;
            }
        }
        return null;
    }

    /// <summary>A zone's current target order.</summary>
    public IReadOnlyList<string> Order(string zone)
    {
        return _design.Order(zone);
    }

    /// <summary>The pad's grid: columns, rows, cells, and the number of free cells (none while
    /// the overflow pager holds keys).</summary>
    public (int Cols, int Rows, IReadOnlyList<PosPadCell> Cells, int Free) Pad()
    {
        var meta = _design.Pad?.Pad;
        // Without pad metadata the grid defaults to 3 columns by 2 rows.
        var cols = PosDesignJson.Int(meta?["cols"]) ?? 3;
        var rows = PosDesignJson.Int(meta?["rows"]) ?? 2;
        var cells = _design.Pad?.Cells ?? [];
        var span = cells.Sum(c => c.Span);
        // Spans can add up to more than cols*rows, so free is clamped at zero. With the 3×2
        // defaults and spans totalling 4, two cells are free.
        var free = _design.Pad?.Overflow.Count > 0 ? 0 : Math.Max(0, cols * rows - span);
        return (cols, rows, cells, free);
    }

    /// <summary>What kind of target an id is in the given zone: an own button, a function-pad
    /// key, a command, a sale block, or something else.</summary>
    public PosDesignTargetKind KindOf(string id, string zone)
    {
        // Custom ids are checked first, so an own button is never reported as a pad key or
        // command.
        if (PosCustomButtons.IsId(id))
        {
            return PosDesignTargetKind.OwnButton;
        }
        var def = PosDesignCatalog.Element(id);
        if (def is null)
        {
            return PosDesignTargetKind.Other;
        }
        if (def.Kind == "command")
        {
            return zone == "functionPad" ? PosDesignTargetKind.PadKey : PosDesignTargetKind.Command;
        }
        return def.Kind is "block" or "chip" ? PosDesignTargetKind.Block : PosDesignTargetKind.Other;
    }

    /// <summary>Everything the editor offers for one target: its arrows, moves, sizes, look
    /// tests, hide, restore, pad span and removal; null when the target sits in no zone.</summary>
    public PosDesignActions? Inspect(string id)
    {
        var zone = ZoneOf(id);
        if (zone is null)
        {
            return null;
        }
        var order = Order(zone);
        // at is -1 if the zone's order does not list the id. Both arrows then show nothing.
        var at = order.ToList().IndexOf(id);

        PosDesignStep Arrow(int delta)
        {
            var to = at + delta;
            if (at < 0 || to < 0 || to >= order.Count)
            {
                return PosDesignStep.None;
            }
            // In the pad an arrow reassigns the key to the neighbouring index. Elsewhere it moves
            // the target within its zone.
            return Step(zone == "functionPad"
                ? PosDesignOp.PadAssign(id, to)
                : PosDesignOp.Move(id, zone, to));
        }

        var kind = KindOf(id, zone);
        var definition = PosDesignCatalog.Element(id);
        var moneyTarget = definition?.Money == true;
        // Pinned means required in the catalog, or hiding is refused with "required" for some
        // other reason.
        var pinned = definition?.Required == true || Try(PosDesignOp.Hide(id)) == "required";
        var moves = new List<PosDesignMoveTarget>();
        // Commands, pad keys and own buttons move among the command zones. Sale blocks move only
        // among sale zones of the same kind as their current zone.
        foreach (var target in kind is PosDesignTargetKind.Command or PosDesignTargetKind.PadKey or PosDesignTargetKind.OwnButton
            ? CommandZones
            : [.. PosDesignCatalog.SaleZones.Where(z => z.Kind == PosDesignCatalog.Zone(zone)?.Kind).Select(z => z.Id)])
        {
            if (target == zone)
            {
                continue;
            }
            if (target == "functionPad")
            {
                var freeCells = Pad().Free;
                // Appended after the last key.
                var op = PosDesignOp.PadAssign(id, int.MaxValue);
                var attempt = Step(op);
                // This flag is set only when the assign succeeds while the pad already has keys
                // and no free cell. Moves to other zones always pass false.
                var useful = attempt.Enabled && freeCells == 0 && Order(target).Count > 0;
                moves.Add(new(target, attempt, useful));
            }
            else
            {
                moves.Add(new(target, Step(PosDesignOp.Move(id, target)), false));
            }
        }

        // The current size needs no try; every other size is tried, and the first refusal other
        // than money is kept.
        var currentSize = PosCommandLook.Code(PosCommandLook.SizeOf(_design.Look(id)?.Size));
        var sizes = new List<PosDesignSizeChoice>();
        string? firstRefusal = null;
        foreach (var size in PosDesignOps.ButtonSizes)
        {
            // The current size gets None, with no refusal, so it never sets firstRefusal.
            var attempt = size == currentSize ? PosDesignStep.None : Step(PosDesignOp.Resize(id, size));
            if (!attempt.Enabled && attempt.Refuse is { } refusal and not "money" && firstRefusal is null)
            {
                firstRefusal = refusal;
            }
            sizes.Add(new(size, attempt, size == currentSize));
        }
        // When every other size is refused for money, or there is no other size, "money" is
        // reported. This applies only if no other refusal was found.
        if (sizes.Where(c => !c.Current).All(c => c.Step.Refuse == "money") && firstRefusal is null)
        {
            firstRefusal = "money";
        }

        var (icon, label) = CurrentLook(id, zone);
        // Each probe uses a value that differs from the current one, so a success means the icon
        // or label can change and not just that it is already set.
        var star = Step(PosDesignOp.SetIcon(id, icon == "star" ? "clock" : "star"));
        var word = Step(PosDesignOp.SetLabel(id, label == "Aa" ? "Ab" : "Aa"));

        // Back to the command's home zone; none when it has no home or is already there.
        var defaultZone = definition?.DefaultZone;
        var restore = defaultZone is null || defaultZone == zone
            ? PosDesignStep.None
            : defaultZone == "functionPad"
                ? Step(PosDesignOp.PadAssign(id, int.MaxValue))
                : Step(PosDesignOp.Move(id, defaultZone));
        // Grow toggles between span 1 and span 2. It is null outside the pad, and remove is null
        // for anything but an own button.
        var grow = zone == "functionPad" ? Step(PosDesignOp.SetPadSpan(id, _design.PadSpan2(id) ? 1 : 2)) : null;
        var remove = kind == PosDesignTargetKind.OwnButton ? Step(PosDesignOp.RemoveButton(id)) : null;

        // An allowed probe is reported with an empty op, because only its availability matters.
        // Position is one-based; at+1 is 0 when the order does not list the id.
        return PosDesignBlockRules.Adjust(this, new PosDesignActions(id, zone, at + 1, order.Count, kind,
            IsVertical(zone), moneyTarget, pinned, Arrow(-1), Arrow(1), moves, sizes, firstRefusal,
            star.Enabled ? new(new JsonObject(), null) : star, word.Enabled ? new(new JsonObject(), null) : word,
            Step(PosDesignOp.Hide(id)), restore, grow, remove, icon, label, currentSize));
    }

    /// <summary>A target's current icon and label: a custom button's own, a function-pad key's
    /// override, otherwise the design's look.</summary>
    public (string? Icon, string? Label) CurrentLook(string id, string zone)
    {
        // A custom button's own icon and label win even when it sits in the pad.
        if (_design.Button(id) is { } custom)
        {
            return (custom.Icon, custom.Label);
        }
        if (zone == "functionPad")
        {
            var key = _design.Pad?.Pad["keys"]?[id] as JsonObject;
            return (PosDesignJson.Str(key?["icon"]), PosDesignJson.Str(key?["label"]));
        }
        var look = _design.Look(id);
        return (look?.Icon, look?.Label);
    }

    // ----- the slot picker -----

    /// <summary>The move operations that would land a target at each free slot of the given
    /// zones, in order — the simulation that decides which slots appear. Moves that fail are
    /// left out.</summary>
    public IReadOnlyList<PosDesignSlot> Slots(string id, IEnumerable<string> zones)
    {
        var slots = new List<PosDesignSlot>();
        foreach (var zone in zones.Distinct(StringComparer.Ordinal))
        {
            var order = Order(zone);
            if (zone == "functionPad")
            {
                // Each existing key index is a swap target. The target's own index drops out
                // because that try is a no-op, not null.
                for (var i = 0; i < order.Count; i++)
                {
                    var op = PosDesignOp.PadAssign(id, i);
                    if (Try(op) is null)
                    {
                        slots.Add(new(zone, i, op));
                    }
                }
                // The end slot is offered only while a cell is free and the target is not already
                // a key. Otherwise only the swaps above apply.
                if (Pad().Free > 0 && !order.Contains(id))
                {
                    var op = PosDesignOp.PadAssign(id, order.Count);
                    if (Try(op) is null)
                    {
                        slots.Add(new(zone, order.Count, op));
                    }
                }
            }
            else
            {
                var from = order.ToList().IndexOf(id);
                for (var to = 0; to <= order.Count; to++)
                {
                    if (from >= 0 && (to == from || to == from + 1))
                    {
                        // Gaps run from 0 to Count. Moving down, removing the target shifts later
                        // items up by one. With order [a,b,c] and id a, gaps 0 and 1 are skipped,
                        // gap 2 becomes index 1 and gap 3 becomes index 2. The slot keeps the gap
                        // and the op keeps the index.
                        continue; // the slot the target is already between: no movement at all
                    }
                    var index = from >= 0 && to > from ? to - 1 : to;
                    var op = PosDesignOp.Move(id, zone, index);
                    if (Try(op) is null)
                    {
                        slots.Add(new(zone, to, op));
                    }
                }
            }
        }
        return slots;
    }

    /// <summary>Swap partners in the pad: every key whose simulated move succeeds.</summary>
    public IReadOnlyList<PosDesignSlot> PadSwaps(string id)
    {
        return [.. Order("functionPad").Select((_, i) => new PosDesignSlot("functionPad", i, PosDesignOp.PadAssign(id, i)))
            .Where(s => Try(s.Op) is null)];
    }

    /// <summary>Targets outside the pad that could be assigned to it: every hidden target and
    /// every other command-zone entry whose simulated assignment to the pad's end succeeds, each
    /// once.</summary>
    public IReadOnlyList<string> PadCandidates()
    {
        var order = Order("functionPad");
        var seen = new List<string>();
        // Hidden targets come first, then the other command zones. The seen list removes
        // duplicates and is also the result.
        foreach (var id in _design.Hidden.Concat(
            CommandZones.Where(z => z != "functionPad").SelectMany(Order)))
        {
            if (!order.Contains(id) && !seen.Contains(id)
                && Try(PosDesignOp.PadAssign(id, order.Count)) is null)
            {
                seen.Add(id);
            }
        }
        return seen;
    }

    // ----- labels and sizes -----

    /// <summary>Label length as the user counts it: surrogate pairs are one character.</summary>
    public static int LabelLength(string s)
    {
        if (string.IsNullOrEmpty(s))
        {
            return 0;
        }
        var length = 0;
        for (var i = 0; i < s.Length; i++)
        {
            // Only a well-formed surrogate pair counts as one. A lone surrogate counts as one on
            // its own, so "a" plus one paired emoji is 3 chars but length 2.
            if (char.IsHighSurrogate(s[i]) && i + 1 < s.Length && char.IsLowSurrogate(s[i + 1]))
            {
                i++;
            }
            length++;
        }
        return length;
    }

    /// <summary>The operation that sets a target's label; text the label normalizer rejects
    /// clears it.</summary>
    public static JsonObject LabelOp(string id, string? text)
    {
        // A null text is normalized as an empty string.
        var normalized = PosDesignJson.Label(JsonValue.Create(text ?? ""));
        return normalized is null ? PosDesignOp.SetLabel(id, null) : PosDesignOp.SetLabel(id, normalized);
    }

    /// <summary>The millimetres a command's button is tall, rounded to a tenth; null without a
    /// positive pixels-per-millimetre figure.</summary>
    public static double? SizeMm(string size, bool money, PosLookInput input, double? dipPerMm) =>
        dipPerMm is > 0
            ? Math.Round(PosCommandLook.Metrics(PosCommandLook.SizeOf(size), money, input).Height / dipPerMm.Value, 1)
            : null;

    /// <summary>The millimetres a touch target measures when it falls below the minimum (12 mm
    /// for money targets, 9 mm otherwise); null when it does not or cannot be measured.</summary>
    public static double? SmallMm(bool touch, double? dipPerMm, double widthDip, double heightDip, bool money)
    {
        if (!touch || dipPerMm is not > 0 || widthDip <= 0 || heightDip <= 0)
        {
            return null;
        }
        // The same rounding the displayed figure uses, so a target is never blocked for
        // millimetres the user is never shown.
        var mm = Math.Round(Math.Min(widthDip, heightDip) / dipPerMm.Value, 1);
        // The small margin stops floating error in a rounded figure from counting as below the
        // minimum. Example: 40 dip at 4.5 dip/mm is 8.888…, shown as 8.9, which is below 9, so 8.9
        // is returned.
        return mm + 1e-9 < (money ? 12d : 9d) ? mm : null;
    }
}
