/*
 * Describes which service-window zones and elements the designer manages and uses that to reorder
 * rendered rows and to build designer-panel rows. Plan turns a saved layout part and element looks
 * into a PosWindowPlan. ArrangeBlocks, Distribute and Arrange then use that plan to compute index
 * permutations and hidden sets for rendered rows or columns. Build produces one panel group per
 * claimed zone plus a hidden group, using Probe to ask PosDesignEditRules whether each edit is
 * allowed. Keys flattens those groups into the keys of the visible panel lines. The catalog,
 * Claimed and Aids together decide which zones and elements take part.
 */
using System.Text.Json.Nodes;

using DravaTra.App.Design.Commands;
using DravaTra.Catalog;
using DravaTra.Design.Look;
using DravaTra.Design.Model;

namespace DravaTra.App.Design.ServiceWindows;

/// <summary>
/// Контракт зон сервисных окон: какие окна и зоны ведёт дизайнер, id элементов
/// и их aid, план размещения по сохранённой раскладке и строки панели дизайнера.
/// </summary>
public static class PosWindowZoneRules
{
    /// <summary>Окна, выносящие зоны как элемент шаблона «service-window».</summary>
    public static IReadOnlyList<(string window, string component)> Windows { get; } =
    [
        ("cashShift", "cash-shift"),
        ("hall", "hall"),
        ("onlineOrders", "online-orders"),
        ("deviceMenu", "device-menu"),
    ];

    /// <summary>Зоны сервисных окон, порядок которых ведёт шаблон.</summary>
    public static IReadOnlyList<string> Claimed { get; } =
    [
        "shiftActions", "daySummaryBlocks", "shiftTasks",
        "hallTabs", "hallTableActions", "hallReservationActions", "hallCallActions",
        "onlineTools", "onlineRow", "deliveryTicket",
        "deviceMenuOperations", "deviceMenuMore", "deviceMenuSettings",
    ];

    /// <summary>Строки меню устройства, стоящие вне секции настроек.</summary>
    public static IReadOnlyList<string> SettingsOutsideSection { get; } =
        ["dmUpdates", "dmSupportLog", "dmRemoteSupport"];

    /// <summary>
    /// Id элемента по aid: точное совпадение или самый длинный шаблон «…-*»,
    /// которому aid соответствует.
    /// </summary>
    public static string? IdOf(string? aid)
    {
        // A null or empty aid never matches, not even a pattern.
        if (string.IsNullOrEmpty(aid)) return null;
        string? best = null;
        int bestLength = -1;
        // An exact match returns at once, even if a wildcard already matched. Otherwise the
        // longest wildcard prefix wins, e.g. "pos-hall-rsv-seat-12" matches "pos-hall-rsv-seat-*"
        // through the 18-character prefix "pos-hall-rsv-seat-".
        foreach (var (id, pattern) in Aids)
        {
            if (pattern == aid) return id;
            // pattern.Length - 1 is the prefix without the "*". The strict ">" keeps the first of
            // two equal-length matches. The length check requires a non-empty suffix, so
            // "pos-hall-rsv-seat-" alone does not match.
            if (pattern.EndsWith("-*", StringComparison.Ordinal) && pattern.Length - 1 > bestLength
                && aid.StartsWith(pattern[..^1], StringComparison.Ordinal)
                && aid.Length > pattern.Length - 1)
            {
                best = id;
                bestLength = pattern.Length - 1;
            }
        }
        return best;
    }

    /// <summary>Заявленные зоны окна (<see cref="Claimed"/>) из <see cref="PosDesignCatalog.WindowZones"/>.</summary>
    public static IReadOnlyList<PosDesignZone> ZonesOf(string window) =>
        [.. PosDesignCatalog.WindowZones.Where(z => z.Window == window && Claimed.Contains(z.Id))];

    /// <summary>Размещаемые элементы окна — те, у которых есть aid в <see cref="Aids"/>.</summary>
    public static IReadOnlyList<PosDesignElement> ElementsOf(string window) =>
        [.. PosDesignCatalog.WindowElements.Where(
            e => e.Window == window && Aids.ContainsKey(e.Id))];

    /// <summary>
    /// Only delegates to PosDesignEditRules, so panel rows and rendering share one notion of
    /// vertical zones.
    /// </summary>
    public static bool Vertical(string zone) => PosDesignEditRules.IsVertical(zone);

    /// <summary>
    /// План размещения окна по сохранённой раскладке и видам элементов.
    /// <c>null</c> — окну нечего менять: ни раскладки его зон, ни видов его элементов.
    /// </summary>
    public static PosWindowPlan? Plan(string window, PosScreenLayoutPart? part, PosScreenDesign? looks)
    {
        // A window with no claimed zones never gets a plan.
        var zones = ZonesOf(window);
        if (zones.Count == 0) return null;
        var zoneIds = zones.Select(z => z.Id).ToHashSet(StringComparer.Ordinal);
        // Unlike ElementsOf, this takes every catalog element of the window, including ones
        // without an aid. Only this set decides hiding and whether looks exist.
        var elements = PosDesignCatalog.WindowElements.Where(e => e.Window == window).ToList();
        var elementIds = elements.Select(e => e.Id).ToHashSet(StringComparer.Ordinal);
        // The layout counts only if it has an entry for one of this window's zones or hides one of
        // its elements. Layout parts for other windows do not make a plan.
        bool arranged = part is not null
            && (part.Zones.Keys.Any(zoneIds.Contains) || part.Hidden.Any(elementIds.Contains));
        bool looked = looks is not null && elements.Any(e => looks.Look(e.Id) is not null);
        if (!arranged && !looked) return null;
        var order = new Dictionary<string, IReadOnlyList<string>>(StringComparer.Ordinal);
        var placed = new HashSet<string>(StringComparer.Ordinal);
        // With a layout, the relevant part is rebuilt as a JSON field of the form {zones, hidden}
        // and resolved through PosDesignLayout, as for other layouts.
        if (arranged)
        {
            var field = new JsonObject();
            var zonesField = new JsonObject();
            foreach (var (zone, list) in part!.Zones)
            {
                // Keys are kept if they are claimed zones of this window or any zone the catalog
                // treats as a window zone. All other keys are dropped before resolving.
                if (!zoneIds.Contains(zone) && !PosDesignCatalog.IsWindowZone(zone)) continue;
                zonesField[zone] = new JsonArray([.. list.Select(i => (JsonNode)JsonValue.Create(i)!)]);
            }
            field["zones"] = zonesField;
            field["hidden"] = new JsonArray([.. part.Hidden
                .Where(elementIds.Contains).Select(i => (JsonNode)JsonValue.Create(i)!)]);
            var resolved = PosDesignLayout.Resolve(
                field, _ => true, PosPadMode.Compact, null, true);
            // Every claimed zone gets an order, an empty list when the resolver gives none for it.
            foreach (var zone in zones)
                order[zone.Id] = resolved.Zones.GetValueOrDefault(zone.Id)
                    ?? new List<string>();
            // Only hidden ids of this window's elements go into the set passed to the plan.
            foreach (var id in resolved.Hidden)
                if (elementIds.Contains(id)) placed.Add(id);
        }
        else
        {
            // Looks without a layout: each zone lists the elements whose catalog DefaultZone is
            // that zone, in catalog order.
            foreach (var zone in zones)
                order[zone.Id] = elements
                    .Where(e => e.DefaultZone == zone.Id).Select(e => e.Id).ToList();
        }
        // Laid records which zones the saved layout actually names. ArrangeBlocks uses it to
        // choose between the plan order and the native order.
        return new PosWindowPlan(window, order, placed, looked ? looks : null, arranged)
        {
            Laid = arranged
                ? part!.Zones.Keys.Where(zoneIds.Contains).ToHashSet(StringComparer.Ordinal)
                : new HashSet<string>(StringComparer.Ordinal),
        };
    }

    /// <summary>
    /// Расстановка блоков колонки по плану. Блок раскрывается только тогда, когда
    /// его элемент может стоять в этой колонке; прочие остаются на своих местах.
    /// </summary>
    public static (IReadOnlyList<int> counts, IReadOnlySet<int> hidden)? ArrangeBlocks(
        IReadOnlyList<string?> blocks, PosWindowPlan? plan, string zone)
    {
        // A plan with only looks, or no plan, returns null, and the caller keeps the blocks as
        // rendered.
        if (plan is null || !plan.Arranged) return null;
        // A block is movable only if its id has an aid and the catalog element allows this zone.
        // Every other block becomes null and so keeps its slot in Arrange.
        var ids = blocks.Select(id => id != null && Aids.ContainsKey(id)
            && PosDesignCatalog.Element(id)?.Zones.Contains(zone) == true ? id : null).ToList();
        // For a zone the layout does not name, the blocks' own order is used. Only hiding then
        // applies.
        var full = plan.Laid.Contains(zone) ? plan.Order(zone) : [.. ids.OfType<string>()];
        return Arrange(ids, full, plan.Hidden);
    }

    /// <summary>Счётчики колонок (первая, вторая) окна по его плану.</summary>
    public static (IReadOnlyList<int> first, IReadOnlyList<int> second) Distribute(
        IReadOnlyList<string?> first, IReadOnlyList<string?> second, PosWindowPlan? plan,
        string firstZone, string secondZone)
    {
        // Each group is a keyed entry plus the null entries right after it in the same column, so
        // unkeyed trailing parts move with their block.
        var groups = new List<(string? aid, string zone, List<int> members)>();
        void place(IReadOnlyList<string?> list, int offset, string zone)
        {
            for (int i = 0; i < list.Count; i++)
            {
                // Example: first = ["a", null, "b"] gives groups (a,[0,1]) and (b,[2]). A leading
                // null, or a null after another null, starts its own fixed group.
                if (list[i] == null && groups.Count > 0 && groups[^1].zone == zone && groups[^1].aid != null)
                    groups[^1].members.Add(offset + i);
                else groups.Add((list[i], zone, [offset + i]));
            }
        }
        place(first, 0, firstZone);
        // Indices of the second column are offset by first.Count, so both results index one
        // combined list.
        place(second, first.Count, secondZone);
        List<int> layout(string zone)
        {
            // Callers must pass a plan, because layout dereferences it without a check.
            var order = plan!.Order(zone).ToList();
            // Keyed groups belong to the zone the plan gives them, or else to their original
            // column, and hidden ones are dropped entirely. Unkeyed groups stay in their original
            // column, so a group can leave one column and appear in the other.
            var real = groups.Select((g, n) => (g, n))
                .Where(t => t.g.aid != null
                    ? !plan.Hidden.Contains(t.g.aid) && (plan.ZoneOf(t.g.aid) ?? t.g.zone) == zone
                    : t.g.zone == zone).ToList();
            // Keyed groups follow plan order. Ids missing from the order go to the end in their
            // original order.
            var keyed = real.Where(t => t.g.aid != null)
                .OrderBy(t => { int i = order.IndexOf(t.g.aid!); return i < 0 ? int.MaxValue : i; })
                .ThenBy(t => t.n).Select(t => t.g).ToList();
            var result = new List<int>();
            int next = 0;
            // Unkeyed groups keep their positions. Each keyed position takes the next sorted keyed
            // group, and all member indices of a group are emitted together.
            foreach (var t in real) result.AddRange((t.g.aid == null ? t.g : keyed[next++]).members);
            return result;
        }
        return (layout(firstZone), layout(secondZone));
    }

    /// <summary>
    /// Расстановка строк: <paramref name="order"/> — порядок колонки,
    /// <paramref name="hidden"/> — строки вне колонок. Строки без id остаются на своих
    /// местах, строки вне порядка уходят на хвост в прежнем порядке.
    /// </summary>
    public static (IReadOnlyList<int> layout, IReadOnlySet<int> hidden) Arrange(
        IReadOnlyList<string?> present, IReadOnlyList<string> order, IReadOnlySet<string> hidden)
    {
        // Rank is the position in order. Ids not in order rank last, and null entries are never
        // ranked.
        int rank(int i) { int r = order.ToList().IndexOf(present[i]!); return r < 0 ? int.MaxValue : r; }
        var keyed = new List<int>();
        for (int i = 0; i < present.Count; i++)
            if (present[i] != null) keyed.Add(i);
        // Строки вне порядка — на хвост В СВОЁМ порядке.
        var sorted = keyed.Select((ix, n) => (ix, n))
            .OrderBy(t => rank(t.ix)).ThenBy(t => t.n).Select(t => t.ix).ToList();
        var layout = Enumerable.Range(0, present.Count).ToArray();
        // layout maps position to source index: keyed positions get the sorted keyed rows, and
        // null positions keep their own index. Example: present ["b", null, "a"], order ["a","b"]
        // gives layout [2,1,0].
        for (int i = 0; i < keyed.Count; i++) layout[keyed[i]] = sorted[i];
        var hiddenIx = new HashSet<int>();
        // Hidden rows stay in layout. They are only reported by index, and the caller decides
        // whether to drop them.
        for (int i = 0; i < present.Count; i++)
            if (present[i] is { } id && hidden.Contains(id)) hiddenIx.Add(i);
        return (layout, hiddenIx);
    }

    /// <summary>
    /// Группы панели дизайнера для окна: по группе на заявленную зону с её видимыми
    /// строками и последняя — скрытые элементы.
    /// </summary>
    public static IReadOnlyList<PosWindowGroup> Build(
        PosDesignEditRules r, string window, string? businessType = null)
    {
        var groups = new List<PosWindowGroup>();
        var zones = ZonesOf(window);
        var elementIds = ElementsOf(window).Select(e => e.Id).ToHashSet(StringComparer.Ordinal);
        foreach (var zone in zones)
        {
            // full is the editor's whole zone order. Only ids of window elements with aids become
            // panel rows.
            var full = r.Order(zone.Id);
            var visible = full.Where(elementIds.Contains).ToList();
            var rows = new List<PosWindowRow>();
            for (int i = 0; i < visible.Count; i++)
            {
                var id = visible[i];
                var el = PosDesignCatalog.Element(id);
                // Moves target the neighbour's index in full, not in visible, because full may
                // contain ids that are not shown. Example: full [x,a,b], visible [a,b]; By(-1) for
                // b probes Move(b, zone, 1).
                PosDesignStep By(int delta)
                {
                    int j = i + delta;
                    if (j < 0 || j >= visible.Count) return PosDesignStep.None;
                    return Probe(r, PosDesignOp.Move(id, zone.Id, full.ToList().IndexOf(visible[j])));
                }
                // Move targets are the window's other claimed zones that the catalog element
                // allows. A missing catalog element allows none.
                var targets = zones.Where(z => z.Id != zone.Id
                        && el?.Zones.Contains(z.Id) == true)
                    .Select(z => new PosDesignMoveTarget(
                        z.Id, Probe(r, PosDesignOp.Move(id, z.Id)), false))
                    .ToList();
                // The icon and label probes toggle against the current look (star↔clock,
                // "Aa"↔"Ab"). This only tests whether a look change is allowed.
                var (icon, capt) = r.CurrentLook(id, zone.Id);
                rows.Add(new PosWindowRow(id, zone.Id, true,
                    (el?.Required ?? false) || r.Try(PosDesignOp.Hide(id)) == "required",
                    el?.Money ?? false, Vertical(zone.Id),
                    Probe(r, PosDesignOp.Hide(id)),
                    By(-1), By(1), targets,
                    Sizes(r, id, zone), LookProbe(r, PosDesignOp.SetIcon(id, icon == "star" ? "clock" : "star")),
                    LookProbe(r, PosDesignOp.SetLabel(id, capt == "Aa" ? "Ab" : "Aa")),
                    icon, capt));
            }
            groups.Add(new PosWindowGroup(zone.Id, false, rows));
        }
        // Скрытые элементы — в свёрнутой группе «hidden».
        var hiddenRows = new List<PosWindowRow>();
        // Duplicates in the design's hidden list give one row.
        foreach (var id in r.Design.Hidden.Distinct(StringComparer.Ordinal))
        {
            if (!elementIds.Contains(id)) continue;
            var el = PosDesignCatalog.Element(id);
            // A hidden element appears only if its default zone is a claimed zone of this window.
            // Its single action probes adding it back there.
            if (el is null || !zones.Any(z => z.Id == el.DefaultZone)) continue;
            hiddenRows.Add(new PosWindowRow(id, el.DefaultZone, false,
                el.Required, el.Money, Vertical(el.DefaultZone),
                Probe(r, PosDesignOp.Add(id, el.DefaultZone)),
                PosDesignStep.None, PosDesignStep.None, Array.Empty<PosDesignMoveTarget>(),
                Array.Empty<PosDesignSizeChoice>(), PosDesignStep.None, PosDesignStep.None, null, null));
        }
        // The hidden group is always appended, collapsed, even when empty. Its rows are ordered by
        // PosCommandRank for the business type and window.
        groups.Add(new PosWindowGroup("hidden", true,
            PosCommandRank.Sort(hiddenRows, row => row.Id, businessType, window, null)));
        return groups;
    }

    /// <summary>Выбор размера кнопки — только для командных строк в ряду.</summary>
    static IReadOnlyList<PosDesignSizeChoice> Sizes(
        PosDesignEditRules r, string id, PosDesignZone z)
    {
        // Only command zones rendered as a row get size choices.
        if (z.Render != "row" || z.Kind != "command") return [];
        var current = PosCommandLook.Code(
            PosCommandLook.SizeOf(r.Design.Look(id)?.Size));
        // The current size gets no step and is marked selected. Every other size probes a Resize.
        var choices = PosDesignOps.ButtonSizes
            .Select(s => new PosDesignSizeChoice(s, s == current
                ? PosDesignStep.None
                : Probe(r, PosDesignOp.Resize(id, s)), s == current))
            .ToList();
        // If no size can be applied, no choices are returned at all, so the picker is hidden.
        return choices.Any(c => c.Step.Enabled) ? choices : [];
    }

    /// <summary>
    /// When the probe is enabled, the returned step carries an empty JSON object instead of op.
    /// When it is not, a fresh probe result is returned.
    /// </summary>
    static PosDesignStep LookProbe(PosDesignEditRules r, JsonObject op)
    {
        var step = Probe(r, op);
        if (step?.Enabled != true) return Probe(r, op);
        return new(new JsonObject(), null);
    }

    /// <summary>
    /// Maps the editor's answer: null means allowed and carries the op; "noop" gives
    /// PosDesignStep.None; any other string is the reason the step is disabled.
    /// </summary>
    public static PosDesignStep Probe(PosDesignEditRules r, JsonObject? op) => r.Try(op) switch
    {
        null => new(op, null),
        "noop" => PosDesignStep.None,
        var why => new(null, why),
    };

    public static IReadOnlyList<string> Keys(
        IReadOnlyList<PosWindowGroup> groups, IReadOnlySet<string> collapsed)
    {
        var keys = new List<string>();
        foreach (var group in groups)
        {
            // An empty hidden group produces no header. Other groups always produce one, even with
            // no rows.
            if (group.Hidden && group.Rows.Count == 0) continue;
            // Headers use "zone:" plus the group zone, and rows use their id. A group's rows are
            // left out when its zone is in collapsed, e.g. ["zone:hallTabs","a","b"] when hallTabs
            // is expanded.
            keys.Add($"zone:{group.Zone}");
            if (!collapsed.Contains(group.Zone))
                keys.AddRange(group.Rows.Select(row => row.Id));
        }
        return keys;
    }

    /// <summary>
    /// Aid элементов сервисных окон по их id; «*» в конце — шаблон, на место
    /// которого встаёт id строки.
    /// </summary>
    public static IReadOnlyDictionary<string, string> Aids { get; } =
        new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["shiftOpen"] = "shift-open-btn",
            ["shiftMove"] = "shift-move-btn",
            ["shiftXReport"] = "shift-x-report-btn",
            ["shiftClose"] = "shift-close-btn",
            ["shiftFiscalOps"] = "shift-fiscal-ops-btn",
            ["shiftHistory"] = "shift-history-btn",
            ["shiftReportPrint"] = "shift-report-print-btn",
            ["shiftZKkt"] = "shift-z-kkt",
            ["shiftTasksOpenSite"] = "pos-shift-tasks-open-site",
            ["daySummaryTotals"] = "pos-day-summary-totals",
            ["daySummaryHours"] = "pos-day-summary-hours",
            ["daySummaryStaff"] = "pos-day-summary-staff",
            ["daySummaryTop"] = "pos-day-summary-top",
            ["hallTabScheme"] = "pos-hall-tab-scheme",
            ["hallTabReservations"] = "pos-hall-tab-reservations",
            ["hallTabCalls"] = "pos-hall-tab-calls",
            ["hallTableOpen"] = "pos-hall-scheme-popover-open",
            ["hallTableSeat"] = "pos-hall-scheme-popover-seat",
            ["hallTableStart"] = "pos-hall-scheme-popover-start",
            ["hallZoom"] = "pos-hall-scheme-fit",
            ["rsvNew"] = "pos-hall-rsv-new",
            ["rsvOpenTicket"] = "pos-hall-rsv-open-ticket-*",
            ["rsvPreorder"] = "pos-hall-rsv-preorder-*",
            ["rsvConfirm"] = "pos-hall-rsv-confirm-*",
            ["rsvSeat"] = "pos-hall-rsv-seat-*",
            ["rsvComplete"] = "pos-hall-rsv-complete-*",
            ["rsvNoShow"] = "pos-hall-rsv-noshow-*",
            ["rsvCancel"] = "pos-hall-rsv-cancel-*",
            ["rsvShowPast"] = "pos-hall-rsv-show-past",
            ["callAck"] = "pos-hall-call-ack-*",
            ["onlineSearch"] = "online-orders-search",
            ["onlineFilter"] = "online-orders-filter",
            ["onlineHandover"] = "online-handover-*",
            ["onlineRefund"] = "online-refund-*",
            ["deliveryEdit"] = "pos-delivery-edit",
            ["deliveryCalc"] = "pos-delivery-calc",
            ["deliverySlip"] = "pos-delivery-slip",
            ["dmNewOrder"] = "pos-menu-new-order",
            ["dmCashShift"] = "open-cash-shift",
            ["dmReceipts"] = "open-receipts",
            ["dmLastReceipt"] = "pos-last-receipt",
            ["dmPrintDocs"] = "pos-menu-print-docs",
            ["dmOpenBills"] = "open-open-bills",
            ["dmOnlineOrders"] = "open-online-orders",
            ["dmWorkspace"] = "pos-menu-workspace",
            ["dmSwitchOperator"] = "switch-operator",
            ["dmKktCopy"] = "pos-kkt-copy",
            ["dmFiscalOps"] = "open-fiscal-ops",
            ["dmTipsDeclare"] = "pos-tips-declare",
            ["dmShiftChange"] = "pos-shift-change",
            ["dmDebtRepay"] = "open-debt-repay",
            ["dmGcSale"] = "open-gc-sale",
            ["dmHall"] = "open-hall-panel",
            ["dmStationSet"] = "pos-kds-station-set",
            ["dmAutonomy"] = "open-autonomy",
            ["dmRegisterName"] = "pos-register-name",
            ["dmLongPress"] = "pos-print-docs-longpress-toggle",
            ["dmTheme"] = "pos-theme-mode-toggle",
            ["dmScreen"] = "pos-touch-screen-toggle",
            ["dmCustomerScreen"] = "pos-customer-screen-toggle",
            ["dmUpdates"] = "pos-update-check",
            ["dmLanguage"] = "pos-menu-language-row",
            ["dmSupportLog"] = "pos-menu-support-log",
            ["dmRemoteSupport"] = "remote-support-block",
            ["dmConfigureScreen"] = "pos-menu-configure-screen",
            ["dmWorkstationLock"] = "pos-menu-workstation-lock",
            ["dmSignOut"] = "pos-menu-sign-out",
            ["dmForgetMe"] = "pos-menu-forget-me",
        };
}
