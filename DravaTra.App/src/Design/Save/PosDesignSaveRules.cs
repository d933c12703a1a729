/*
 * Provides the rules for saving a POS screen design across a network of devices. It parses the
 * device registry from a domain document and grades each device's freshness by how long ago it was
 * last seen. From that it works out what the save screen offers: which board is the base, what to
 * name a device profile, how many screens share the base, and which screens of another form share
 * it too. Profiles joins the per-device workspaces in the file with the registry by device id, and
 * TransferCandidate and RetireCandidates filter that list down to long-offline rows. View maps a
 * write result to UI keys, and Diff summarises hidden, shown and moved cards between two designs;
 * no state is kept, and time-dependent results depend only on the passed now.
 */
using System.Globalization;
using System.Text.Json.Nodes;
using DravaTra.Catalog;
using DravaTra.Design.Draft;
using DravaTra.Design.Model;
using DravaTra.Design.Write;

namespace DravaTra.App.Design.Save;

/// <summary>Чистые правила сети экранов — тот же файл, тот же счёт, тот же выбор для обеих платформ.</summary>
public static class PosDesignSaveRules
{
    /// <summary>14 дней без входа — устройство из сети прячется, запись в облаке остаётся.</summary>
    public static readonly TimeSpan LongOfflineAfter = TimeSpan.FromDays(14);

    /// <summary>
    /// Either marker is enough: a status of "retired" or a true retired flag.
    /// </summary>
    private static bool IsRetired(JsonObject e)
        => PosDesignJson.Str(e["status"]) == "retired" || PosDesignJson.IsTrue(e["retired"]);

    /// <summary>Реестр из доменного сообщения: читает и убранные записи, разборчивая запись — ни одной.</summary>
    public static IReadOnlyList<PosDesignRegister> Registers(JsonObject? doc)
    {
        // A null document or a registers value that is not an object yields an empty list rather
        // than an error.
        if (doc?["registers"] is not JsonObject r) return Array.Empty<PosDesignRegister>();
        var acc = new List<PosDesignRegister>();
        // Each property key becomes the register id; entries that are not objects are skipped,
        // while retired entries are kept and only flagged.
        foreach (var (id, node) in r)
            if (node is JsonObject e)
            {
                // lastSeenAt is parsed to Unix milliseconds; when it cannot be parsed, LastSeen
                // stays null, and Freshness then reports the device as Hidden.
                var t = PosDesignJson.ParseTime(PosDesignJson.Str(e["lastSeenAt"]));
                var form = PosDesignJson.Str(e["device"]?["form"]);
                // An empty name becomes null, but a name of only spaces passes the length check
                // and is trimmed to an empty string.
                var name = PosDesignJson.Str(e["name"]) is { Length: > 0 } n ? n.Trim() : null;
                // Any form other than the three known ones is stored as null.
                acc.Add(new PosDesignRegister(id, name, form is "phone" or "touch" or "desktop" ? form : null,
                    t is null ? null : DateTimeOffset.FromUnixTimeMilliseconds(t.Value), IsRetired(e)));
            }

        return acc;
    }

    /// <summary>Свежесть устройства — по домену: сутки / 14 дней / девяносто дней / убранное.</summary>
    public static PosDesignFreshness Freshness(PosDesignRegister r, DateTimeOffset now)
    {
        // Retired or never-seen devices are hidden whatever their age.
        if (r.Retired || r.LastSeen is not { } last) return PosDesignFreshness.Hidden;
        var age = now - last;
        // The bounds are inclusive: seen 20 hours ago gives Fresh, exactly 14 days gives Idle, 30
        // days gives Stale, and 91 days gives Hidden.
        if (age <= TimeSpan.FromDays(1)) return PosDesignFreshness.Fresh;
        if (age <= LongOfflineAfter) return PosDesignFreshness.Idle;
        return age <= TimeSpan.FromDays(90) ? PosDesignFreshness.Stale : PosDesignFreshness.Hidden;
    }

    /// <summary>Форма записи из облачного сообщения — только из трёх школьных.</summary>
    private static string? FormOf(JsonObject ws)
    {
        // Applies the same three-value filter as the registry parsing, but reads target.form of a
        // workspace.
        var f = PosDesignJson.Str(ws["target"]?["form"]);
        return f is "phone" or "touch" or "desktop" ? f : null;
    }

    /// <summary>Человеческое имя записи в облаке: имя hub-а, без него — сам id, у default — домашнее.</summary>
    private static string NameOf(JsonObject? ws, string id)
        => PosDesignJson.Str(ws?["name"]) is { Length: > 0 } n ? n.Trim() : id == "default" ? S.WsDefaultName : id;

    /// <summary>Имя профиля устройства: оригинал + « · устройство», не длиннее 40 символов кодовых точек.</summary>
    public static string ProfileName(string source, string deviceName)
    {
        // A null device name is treated like an empty one.
        var dn = (deviceName ?? "").Trim();
        // Without a device name, the source is cut to 40 code points without trimming.
        if (dn.Length == 0) return PosDesignJson.TakeCodePoints(source, 40);
        var tail = " · " + dn;
        // With a device name of "Kasse 2", the tail " · Kasse 2" takes 10 code points, leaving 30
        // for the source; if the tail alone reaches 40, the device name cut to 40 is used instead.
        var left = 40 - PosDesignJson.CodePoints(tail);
        // The source is trimmed before and after the cut, so the cut never leaves a space in front
        // of the separator.
        return left <= 0 ? PosDesignJson.TakeCodePoints(dn, 40) : PosDesignJson.TakeCodePoints(source.Trim(), left).Trim() + tail;
    }

    /// <summary>Выбор на экране сохранения: ветка, кандидат доски, подпись устройства, счёт и «другие экраны».</summary>
    public static PosDesignSaveChoice Choice(JsonObject file, string workspace, PosDesignContext ctx, IReadOnlyList<PosDesignRegister> registers, DateTimeOffset now)
    {
        // ws is null when the workspace id is absent, and NameOf then falls back to the id itself.
        var raw = PosDesignSave.WorkspacesRaw(file);
        var ws = raw?[workspace] as JsonObject;
        var bound = NameOf(ws, workspace);
        // True only when the chosen workspace is this device's own profile; a null DeviceId always
        // gives false.
        var here = ctx.DeviceId is { } dev && PosDesignJson.Str(ws?["deviceProfile"]?["deviceId"]) == dev;
        // своя память устройства: база не «эта доска, только доработанная», а доска, с которой он отделился
        var basedOn = here ? PosDesignJson.Str(ws?["basedOn"]?["workspaceId"]) is { } b && raw?[b] is JsonObject ? b : null : workspace;
        string? baseName = basedOn is null ? null : NameOf(raw?[basedOn] as JsonObject, basedOn);
        // An own profile keeps its current name; otherwise a name is derived from the board and
        // the device.
        var profile = here ? bound : PosDesignSaveRules.ProfileName(bound, ctx.DeviceName);
        var count = 0;
        var others = new List<PosDesignOtherScreen>();
        // Screens are counted only when there is a base and the workspace set can be read.
        if (basedOn is not null && PosWorkspaces.Read(file) is { } set)
        {
            // The current device is always kept, while other devices are kept only when they are
            // not Hidden.
            var known = registers.Where(r => r.Id == ctx.DeviceId || Freshness(r, now) != PosDesignFreshness.Hidden).ToList();
            // If this device is missing from the registry, it is added as seen now, so that it
            // counts itself.
            if (ctx.DeviceId is { } me && known.All(r => r.Id != me))
                known.Add(new PosDesignRegister(me, ctx.DeviceName, ctx.FormFactor, now, false));
            // These ids are the known device set that resolution sees, so devices that were
            // filtered out do not affect which board another device lands on.
            var pool = known.Select(r => r.Id).ToHashSet(StringComparer.Ordinal);
            foreach (var r in known)
            {
                // This device on its own profile counts toward basedOn directly; every other
                // device, and this device when on a shared board, is resolved by the display rule,
                // and only devices landing on basedOn are counted.
                if ((r.Id == ctx.DeviceId && here ? basedOn : Resolved(set, r, pool)) != basedOn) continue;
                count++;
                // Only other devices with a known form that differs from this device's form are
                // listed; same-form or unknown-form devices are counted but not shown.
                if (r.Id != ctx.DeviceId && r.Form is { } f && ctx.FormFactor is { } fx && f != fx)
                    others.Add(new PosDesignOtherScreen(r.Id, r.Name ?? r.Id, f));
            }
        }

        // Creating an own profile is offered only when the device is not already on one and the
        // file holds no profile id for it.
        var offer = !here && PosDesignSave.DeviceProfileId(file, ctx.DeviceId) is null;
        // The count is clamped to at least 1, so the screen never shows zero sharers.
        return new PosDesignSaveChoice(here, workspace, bound, basedOn, baseName, basedOn is not null,
            profile, Math.Max(count, 1), others, offer, here && basedOn is not null, registers.Count > 0);
    }

    /// <summary>На какую доску принадлежность записи реестра — то же правило, что решает экран при показе.</summary>
    private static string? Resolved(PosWorkspaceSet set, PosDesignRegister r, IReadOnlyCollection<string> known)
        => PosWorkspaces.Resolve(set, new PosWorkspaceContext(r.Id, null, null, known, "pos",
            r.Form switch { "phone" => PosFormFactor.Phone, "desktop" => PosFormFactor.Desktop, "touch" => PosFormFactor.Touch, _ => null })).Workspace?.Id;

    /// <summary>Итог записи.</summary>
    public static PosDesignSaveView View(PosDesignWrite w) => w.Kind switch
    {
        PosDesignSaveKind.Saved => new("saved", "savedCloud", "pos-dm-saved", PosDesignSaveNext.Done),
        PosDesignSaveKind.SavedLocal or PosDesignSaveKind.SaveFailed
            => new("savedLocal", "savedLocal", "pos-dm-saved-local", PosDesignSaveNext.Done),
        PosDesignSaveKind.NoFile => new("noFile", "saveNoFile", "pos-dm-save-nofile", PosDesignSaveNext.Done),
        PosDesignSaveKind.Denied => new("denied", "saveDenied", "pos-dm-save-denied", PosDesignSaveNext.Done),
        PosDesignSaveKind.Conflict => new("conflict", "conflictTitle", "pos-dm-conflict", PosDesignSaveNext.Conflict, w.Reason),
        PosDesignSaveKind.Discarded => new("discarded", null, "pos-dm-conflict-take", PosDesignSaveNext.Done),
        PosDesignSaveKind.Rejected when w.Code == "limit" && w.Op is null
            => new("limit", "saveLimit", "pos-dm-save-limit", PosDesignSaveNext.Limit, "limit"),
        PosDesignSaveKind.Rejected => new("rejected", "saveError", "pos-dm-save-error", PosDesignSaveNext.Rejected, w.Code),
        _ => new("failed", "saveError", "pos-dm-save-error", PosDesignSaveNext.Retry),
    };

    /// <summary>Версии устройств из облака, по сетевому реестру: чьё-то, имя реестра оригинала, свежесть, убран ли.</summary>
    public static IReadOnlyList<PosDesignProfileRow> Profiles(JsonObject? file, string deviceId, IReadOnlyList<PosDesignRegister> registers, DateTimeOffset now)
    {
        // A null file, or a file without workspaces, yields no rows.
        var raw = file is null ? null : PosDesignSave.WorkspacesRaw(file);
        if (raw is null) return Array.Empty<PosDesignProfileRow>();
        // When an id appears more than once in the registry, the first entry wins, compared
        // ordinally.
        var reg = registers.GroupBy(r => r.Id, StringComparer.Ordinal).ToDictionary(g => g.Key, g => g.First(), StringComparer.Ordinal);
        var acc = new List<PosDesignProfileRow>();
        // Only workspaces whose deviceProfile has a non-empty deviceId other than the caller's own
        // are listed.
        foreach (var (id, node) in raw)
            if (node is JsonObject ws && ws["deviceProfile"] is JsonObject prof
                  && PosDesignJson.Str(prof["deviceId"]) is { Length: > 0 } d && d != deviceId)
            {
                var r = reg.GetValueOrDefault(d);
                // A device that is missing from the registry is treated as retired.
                var retired = r is null || r.Retired;
                var state = r is null ? PosDesignFreshness.Hidden : Freshness(r, now);
                // The updatedAt time falls back to the profile's at; the long-offline flag is set
                // for retired, Stale or Hidden devices, and the last argument carries the retired
                // state.
                acc.Add(new PosDesignProfileRow(id, NameOf(ws, id), d, r?.Name, FormOf(ws),
                    PosDesignJson.Str(ws["updatedAt"]) ?? PosDesignJson.Str(prof["at"]),
                    retired || state is PosDesignFreshness.Stale or PosDesignFreshness.Hidden, retired));
            }

        return acc;
    }

    /// <summary>Давно не входившая версия, которую можно взять сюда — одна: сперва своей формы, затем самая свежая.</summary>
    public static PosDesignProfileRow? TransferCandidate(JsonObject? file, PosDesignContext ctx,
        IReadOnlyList<PosDesignRegister> registers, DateTimeOffset now, IReadOnlyCollection<string>? declined = null)
    {
        // у устройства со своей версией приносить нечего
        if (file is null || ctx.DeviceId is null || PosDesignSave.DeviceProfileId(file, ctx.DeviceId) is not null) return null;
        // Sorting by a descending bool puts own-form rows first, then the newest; an unparseable
        // time counts as 0 and sorts last, so for a phone device an older phone row beats a newer
        // touch row.
        return Profiles(file, ctx.DeviceId, registers, now)
            .Where(p => p.LongOffline && declined?.Contains(p.WorkspaceId) != true)
            .OrderByDescending(p => p.Form is not null && p.Form == ctx.FormFactor)
            .ThenByDescending(p => PosDesignJson.ParseTime(p.At) ?? 0L)
            .FirstOrDefault();
    }

    /// <summary>Давно не входившие версии для удаления — осиротевшие сверху.</summary>
    public static IReadOnlyList<PosDesignProfileRow> RetireCandidates(JsonObject? file, string deviceId,
        IReadOnlyList<PosDesignRegister> registers, DateTimeOffset now)
    {
        List<PosDesignProfileRow> acc = [];
        // OrderByDescending is stable, so orphans come first and the rows otherwise keep their
        // file order.
        acc.AddRange(Profiles(file, deviceId, registers, now).Where(p => p.LongOffline).OrderByDescending(p => p.Orphan));
        return acc;
    }

    /// <summary>Подпись версии для списка: чьё устройство, форма, дата, «давно не входило».</summary>
    public static string ProfileCaption(PosDesignProfileRow p, string staleWord)
    {
        // The device name falls back to the device id.
        List<string> parts = [p.DeviceName ?? p.DeviceId];
        if (p.Form is { } f) parts.Add(f);
        // The timestamp is shown in local time as day.month.year, and a time that cannot be parsed
        // is left out.
        if (PosDesignJson.ParseTime(p.At) is { } ms)
            parts.Add(DateTimeOffset.FromUnixTimeMilliseconds(ms).ToLocalTime().ToString("dd.MM.yyyy", CultureInfo.InvariantCulture));
        // An empty stale word adds nothing to the caption.
        if (p.LongOffline && staleWord is { Length: > 0 }) parts.Add(staleWord);
        return string.Join(" · ", parts);
    }

    /// <summary>Сводка правок для карточки конфликта: облако против оригинала.</summary>
    public static IReadOnlyList<PosDesignDiffLine> Diff(JsonObject? before, JsonObject? cloud, JsonObject? appearance, PosScreenDesignOptions view, int max = 6)
    {
        if (before is null || cloud is null) return Array.Empty<PosDesignDiffLine>();
        // Both designs are resolved with the same appearance and view options, so any difference
        // comes only from the documents themselves.
        var b = PosScreenDesigns.Resolve(before, appearance, view);
        var c = PosScreenDesigns.Resolve(cloud, appearance, view);
        var acc = new List<PosDesignDiffLine>();
        // Newly hidden and newly shown cards are sorted ordinally, so the output is stable.
        foreach (var id in c.Hidden.Where(id => !b.Hidden.Contains(id)).Order(StringComparer.Ordinal))
            acc.Add(new PosDesignDiffLine("hidden", id));
        foreach (var id in b.Hidden.Where(id => !c.Hidden.Contains(id)).Order(StringComparer.Ordinal))
            acc.Add(new PosDesignDiffLine("shown", id));
        var pos = Where(b);
        // A card is reported as moved only if it was placed and visible before and its zone or
        // index changed; the position is 1-based, so index 2 shows as position 3.
        foreach (var (id, (zone, at)) in Where(c))
            if (pos.TryGetValue(id, out var p) && !b.Hidden.Contains(id) && (p.Zone != zone || p.Index != at))
                acc.Add(new PosDesignDiffLine("moved", id, zone, at + 1));
        // The cut to max is taken after hidden and shown lines, so moves are the first to be
        // dropped.
        return acc.Take(max).ToList();
    }

    /// <summary>Карточный id → (зона, позиция) по всем картам решения.</summary>
    private static Dictionary<string, (string Zone, int Index)> Where(PosScreenDesign d)
    {
        Dictionary<string, (string, int)> map = new(StringComparer.Ordinal);
        foreach (var (zone, cards) in d.Zones)
            for (var i = 0; i < cards.Count; i++) map.TryAdd(cards[i], (zone, i));
        return map;
    }

    /// <summary>Строка в карточке конфликта: что изменилось и чего это касается.</summary>
    public sealed record PosDesignDiffLine(string Kind, string Id, string? Zone = null, int? Position = null);
}
