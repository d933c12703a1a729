using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using DravaTra.Catalog;
using DravaTra.Design.Look;
using DravaTra.Design.Model;

namespace DravaTra.App.Screens;

internal sealed record PosCommandHandler(
    Func<PosCommandContext, PosCommandContext> Facts,
    Func<string, string> Label,
    Func<string, bool> Run,
    Func<string, string>? Hint = null);

public sealed record PosDesignHostButton(string Id, PosCustomButtonAction Action);

public sealed class PosDesignHostState
{
    private PosDesignHostState(PosScreenDesign design,
                               IReadOnlyDictionary<string, PosCustomButtonAction> actions,
                               IReadOnlyDictionary<string, IReadOnlyList<string>> raw)
    {
        Design = design;
        Actions = actions;
        RawZones = raw;
    }

    public PosScreenDesign Design { get; }

    /// <summary>
    /// The session's stash: every valid custom button of the design, keyed by its raw id.
    /// </summary>
    public IReadOnlyDictionary<string, PosCustomButtonAction> Actions { get; }

    /// <summary>The zone lists as saved (catalog ids and custom ids, untouched) -- for the layout screens.</summary>
    public IReadOnlyDictionary<string, IReadOnlyList<string>> RawZones { get; }

    /// <summary>Whether anything here alters a zone or defines an action -- when not, design mode changes nothing.</summary>
    public bool Any => (Design.Design["looks"] as JsonObject)?.Count > 0
        || (Design.Design["padSpan"] as JsonObject)?.Count > 0
        || (Design.Design["lists"] as JsonObject)?.Count > 0
        || RawZones.Values.Any(z => z.Any(Actions.ContainsKey));

    /// <summary>The zone's ids as saved -- for the layout screens; custom ids as they are in the store.</summary>
    public IReadOnlyList<string> Raw(string zone) => RawZones.GetValueOrDefault(zone) ?? Array.Empty<string>();

    /// <summary>
    /// What the screen's design store contributes, for the form factor in effect: the form's
    /// design part with its valid custom buttons stashed by id. Null for no design.
    /// <paramref name="listViews"/> is optional.
    /// </summary>
    public static PosDesignHostState? Of(JsonObject? design, PosScreenLayout layout,
                                          PosFormFactor? formFactor, PosButtonTargets? targets,
                                          string businessType,
                                          IReadOnlyDictionary<string, IReadOnlyCollection<string>>? listViews,
                                          string platform = "windows")
    {
        if (design is null || layout is null) return null;
        // Falls back to "base" when no form factor is given or the layout has no form for it.
        var formId = formFactor is { } f && layout.Forms.ContainsKey(f) ? PosFormFactors.Id(f) : "base";
        var part = PosScreenDesigns.PartOf(design, formId);
        var refs = targets?.ToRefs();
        var actions = new List<KeyValuePair<string, PosCustomButton>>();
        var invalid = new List<KeyValuePair<string, string>>();
        foreach (var (rawId, buttonNode) in PosCustomButtons.Raw(design))
        {
            var reason = PosCustomButtons.Problem(buttonNode, refs);
            if (reason is not null) invalid.Add(new KeyValuePair<string, string>(rawId, reason));
            else actions.Add(new KeyValuePair<string, PosCustomButton>(rawId, PosCustomButtons.Sanitize(buttonNode)));
        }
        var lists = new List<KeyValuePair<string, PosResolvedListView>>();
        // The form's part must carry a "lists" object. A missing one fails here.
        foreach (var (id, v) in (JsonObject)part["lists"]!)
        {
            var resolved = PosScreenLists.Resolve(id, v as JsonObject, platform, listViews?.GetValueOrDefault(id));
            if (resolved is not null) lists.Add(new KeyValuePair<string, PosResolvedListView>(id, resolved));
        }
        // The scratch design has no zones yet. ActionOf reads the validated buttons and lists from
        // it, so it must be built before the stash.
        var scratch = new PosScreenDesign(formId, null, null,
            new Dictionary<string, List<string>>(StringComparer.Ordinal), Array.Empty<string>(),
            part, actions, invalid, null, lists, PosDesignJson.Int(design["catalogRev"]));
        var stash = new Dictionary<string, PosCustomButtonAction>(StringComparer.Ordinal);
        // A button that passes validation but yields no action stays out of the stash, so Place
        // and Zone never show it.
        foreach (var (rawId, _) in actions)
        {
            var action = PosCustomButtonActions.ActionOf(scratch, rawId, targets, businessType);
            if (action is not null) stash[rawId] = action;
        }
        var buildFacts = PosScreenLayouts.PartFor(layout, formFactor);
        var rawZones = buildFacts.Zones.ToDictionary(kv => kv.Key, kv => kv.Value, StringComparer.Ordinal);
        return new PosDesignHostState(scratch, stash, rawZones);
    }

    /// <summary>A zone's ids, placed on it: the saved order first (stock ids that are placed,
    /// custom buttons that are stashed), then the rest of the placed list.</summary>
    public IReadOnlyList<string> Place(string zone, IReadOnlyList<string> placed)
    {
        var ids = Raw(zone);
        // When no stashed custom button is saved in this zone, the caller's list is returned as it
        // is and the saved order is ignored.
        if (!ids.Any(Actions.ContainsKey)) return placed;
        var found = placed.ToHashSet(StringComparer.Ordinal);
        var result = new List<string>();
        foreach (var id in ids)
        {
            // Custom ids are kept only when stashed, stock ids only when the caller placed them,
            // and repeats are skipped. For example, saved [a, c1, b] with c1 stashed and placed
            // [b, a, d] gives [a, c1, b, d].
            if (PosCustomButtons.IsId(id)) { if (Actions.ContainsKey(id) && !result.Contains(id)) result.Add(id); }
            else if (found.Contains(id) && !result.Contains(id)) result.Add(id);
        }
        foreach (var id in placed) if (!result.Contains(id)) result.Add(id);
        return result;
    }

    /// <summary>
    /// The saved pad as cells (1x1 default) plus the ids the grid drops.
    /// </summary>
    public PosDesignPadSplit Pad(IReadOnlyList<string> padIds, int cols, int rows)
    {
        var spans = (JsonObject?)Design.Design["padSpan"];
        // Columns and rows are clamped to at least 1, so a zero or negative size still gives a
        // one-cell grid.
        var (cells, overflow) = PosScreenDesigns.PadCells(padIds, spans, Math.Max(1, cols), Math.Max(1, rows));
        return new PosDesignPadSplit(cells, overflow, cells.Any(c => c.Span > 1));
    }

    public PosDesignPadSplit? PadSplit(IReadOnlyList<string> legacy, (int Cols, int Rows)? pad)
    {
        if (pad is not var (cols, rows)) return null;
        var base1 = Place("functionPad", legacy);
        var split = Pad(base1, cols, rows);
        // Null means the plain pad is enough: there are no spans, nothing overflows, and Place
        // added no custom button (the counts still match).
        return !split.HasSpans && split.Overflow.Count <= 0 && base1.Count == legacy.Count ? null : split;
    }

    public IReadOnlyList<string> Zone(string zone, Func<string, IReadOnlyList<string>> legacy, (int Cols, int Rows)? pad)
    {
        // This is computed for every zone, because ids that do not fit the pad grid land in other
        // zones.
        var pp = PadSplit(legacy("functionPad"), pad);
        if (zone == "functionPad")
            return pp is not null ? [.. pp.Cells.Select(c => c.Id)] : legacy(zone);
        var result = Place(zone, legacy(zone)).ToList();
        // With no pad grid at all, every stashed custom id saved on the pad is treated as
        // overflow.
        foreach (var id in pp?.Overflow ?? (pad is null ? Raw("functionPad").Where(Actions.ContainsKey).ToList() : []))
        {
            // Custom ids always overflow to "ticketMore". Stock ids go to their catalog default
            // zone, and ids unknown to the catalog match no zone.
            if (OverflowZoneOf(id) != zone || result.Contains(id)) continue;
            result.Add(id);
        }
        return result;
    }

    public static string? OverflowZoneOf(string id) => PosCustomButtons.IsId(id)
        ? "ticketMore"
        : PosScreenCatalog.Element(id)?.DefaultZone;
}

public sealed record PosDesignPadSplit(IReadOnlyList<PosPadCell> Cells, IReadOnlyList<string> Overflow, bool HasSpans);

/// <summary>
/// The view side of a screen's looks: rendering the designed look of a command or a list line.
/// </summary>
public static class PosDesignHost
{
    /// <summary>
    /// A command's caption as the device has it: <c>(glyph, word)</c>, the glyph split off a
    /// leading token that holds no letter or digit.
    /// </summary>
    public static (string? Glyph, string Word) SplitGlyph(string label)
    {
        var i = label.IndexOf(' ');
        // A split needs a space after the first character and before the last. "+ Add" gives ("+",
        // "Add"), while "Add item" and " Add" stay whole.
        return i > 0 && i < label.Length - 1 && !label[..i].Any(char.IsLetterOrDigit)
            ? (label[..i], label[(i + 1)..].TrimStart())
            : (null, label);
    }

    /// <summary>
    /// What a face was asked to show, as the device's button tag holds it -- the measure shared
    /// between the devices (the contract's <see cref="PosCommandLook.Code"/>).
    /// </summary>
    public static string ItemStatus(PosCommandFace f, bool iconDrawn, string commandName)
    {
        var label = !f.Metrics.ShowLabel ? "none" : f.Label != commandName ? "own" : "command";
        // The icon name is reported only when it was actually drawn; otherwise the face counts as
        // showing the glyph.
        var icon = f.Icon is not null && iconDrawn ? f.Icon! : "glyph";
        return $"size={PosCommandLook.Code(f.Metrics.Size)};icon={icon};label={label}";
    }

    /// <summary>
    /// Whether a face carries anything a stock button does not show.
    /// </summary>
    public static bool Changed(PosCommandFace f, string commandName) =>
        !f.Metrics.Today || f.Icon is not null || f.Label != commandName;

    /// <summary>Whether a line in this look variant should show the named element -- what a
    /// list's <see cref="PosListLook.Shows"/> says; no look or today's look shows it.</summary>
    public static bool ShowsLineField(PosListLook? look, string field) =>
        look is null || look.Today || look.Shows(field);
}
