/*
 * Turns stored order JSON, kitchen station settings and sent order commands into kitchen print
 * jobs, using only the values passed in and no shared state. PrintOnSaveOf and PlanOf choose among
 * no printing, one receipt copy, or one job per station printer. LinesOf decodes order items into
 * canonical ticket lines. Touched, TouchedOnly and WithLedgerBase narrow those lines to what a
 * save changed, and AfterPaper rebuilds the sent ledger once a batch is on paper. Common builds
 * the header that Jobs, Reprints and Expo copy per station. PrintBody wraps a document for
 * sending, and FromRelay and FromLan map the reply to queued, printed or failed.
 */
#nullable enable

using System.Globalization;
using System.Text.Json.Nodes;
using Garvora.Core.Json;
using Garvora.Core.Models;
using Garvora.Core.Signal;
using Garvora.Orders.Bill;
using Garvora.Orders.KitchenPaper;
using DravaTra.Print;
using Settings = Garvora.Orders.KitchenPaper.KitchenStations.Settings;

namespace DravaTra.App.Session;

/// <summary>The pure kitchen printing model and its "decide/derive" steps, testable
/// without WPF, a printer or the cart store. The kitchen core (prep routing, batch diff,
/// compose) lives in Garvora.Orders (KitchenStations/KitchenTicket).</summary>
public static class PosKitchenPrintPlan
{
    /// <summary><c>sharedTerminal.printOnSave</c> when it is one of the known values,
    /// or "stations" when not set / unknown (a bad value also falls back, no throw).</summary>
    public static string PrintOnSaveOf(string? appearanceJson)
    {
        // Only JsonException from parsing is caught here. Any other exception still reaches the
        // caller.
        try
        {
            // The blank check keeps Parse from ever seeing empty text. A non-object root, a
            // missing sharedTerminal, or an unlisted value such as "sometimes" all fall through to
            // the default.
            if (!string.IsNullOrWhiteSpace(appearanceJson) &&
                JsonNode.Parse(appearanceJson) is JsonObject root &&
                root["sharedTerminal"] as JsonObject is { } shared &&
                PosKitchenSignals.Str(shared, "printOnSave") is { } p && p is "stations" or "changes" or "ask" or "off")
            {
                return p;
            }
        }
        catch (System.Text.Json.JsonException)
        {
            // a bad stored value falls back, no throw
        }
        // The default when the setting is absent or not one of the four accepted values.
        return "stations";
    }

    /// <summary>
    /// Example: PlanOf("ask", 0) is Receipt, but PlanOf("stations", 0) is Stations. Jobs then loops
    /// over no stations and returns an empty list.
    /// </summary>
    public static PosKitchenPlanKind PlanOf(string printOnSave, int posStations) => printOnSave switch
    {
        "off" => PosKitchenPlanKind.None,
        "changes" or "ask" => posStations <= 0 ? PosKitchenPlanKind.Receipt : PosKitchenPlanKind.Stations,
        _ => PosKitchenPlanKind.Stations,
    };

    /// <summary>kitchenStationsOf: all, or the current location's stations.</summary>
    public static List<KitchenStation> StationsOf(Settings s, string locationId) =>
        s.Stations.Where(st => string.IsNullOrEmpty(st.LocationId) || st.LocationId == locationId).ToList();

    /// <summary>posKitchenStations: pick THIS device's printer for each of the location's
    /// stations (no round-robin, no server), station order, skipping station-less ones.</summary>
    public static List<(KitchenStation Station, KitchenStationPrinter Printer)> PosStations(
        Settings s, string locationId, long nowMs)
    {
        // Stations come from StationsOf, so a station with no LocationId counts for every
        // location.
        List<(KitchenStation, KitchenStationPrinter)> all = [];
        foreach (KitchenStation station in StationsOf(s, locationId))
        {
            // A station with no printer on this device for this location is left out. The rest
            // keep their settings order.
            KitchenStationPrinter? p = KitchenStations.PosPrinter(s.StationPrinters, station.Id, locationId, nowMs);
            if (p is not null) all.Add((station, p));
        }
        return all;
    }

    /// <summary>buildKitchenLinesFromOrder: decode active non-open lines (sub-lines in
    /// place) and resolve them via the pure canon. Combo picks ride each line by name.</summary>
    public static List<KitchenTicketLine> LinesOf(PosKitchenOrder order, PosKitchenMenu menu, string locale)
    {
        List<KitchenCanonItem> items = [];
        foreach (JsonObject jitem in order.Items)
        {
            OrderItem? decoded;
            try
            {
                // Each item is serialized back to text so the shared deserializer applies the
                // OrderItem mapping.
                decoded = GarvoraJson.Deserialize<OrderItem>(jitem.ToJsonString());
            }
            catch (Exception e) when (e is System.Text.Json.JsonException or InvalidOperationException)
            {
                // Only JSON and invalid-operation failures are skipped; any other exception
                // propagates.
                continue; // a corrupt entry is skipped, the order keeps printing
            }
            if (decoded is null) continue;
            OrderItem it = decoded;
            // Open items are excluded two ways: by an "open:" id prefix, or by an itemType of
            // "open" in the raw JSON.
            if (it.ItemId.StartsWith("open:", StringComparison.Ordinal)) continue;
            if (jitem["itemType"] is System.Text.Json.Nodes.JsonValue t && t.TryGetValue(out string? ts) && ts == "open") continue;
            List<string> options = BillBuilder.OptionParts(it, menu.Option, locale);
            // Name fallback order: the item's own name, then the menu's name for the id, then the
            // raw item id.
            string name = !string.IsNullOrWhiteSpace(it.ItemName) ? it.ItemName!
                : menu.Items.TryGetValue(it.ItemId, out string? known) ? known : it.ItemId;
            // When the menu has no entry, allergens stays null, so Tags and AllergenCodes are both
            // null.
            menu.AllergensOf.TryGetValue(it.ItemId, out IReadOnlyList<string>? allergens);
            items.Add(new KitchenCanonItem
            {
                LineId = string.IsNullOrEmpty(it.LineId) ? null : it.LineId,
                ItemName = name,
                Quantity = it.Quantity,
                WorkflowStatus = order.Cancelled ? "cancelled" : it.WorkflowStatus,
                Held = it.Held == true,
                PrepAhead = it.PrepAhead == true,
                OptionNames = options.Count > 0 ? options : null,
                ComboSelections = it.ComboSelections is { Count: > 0 }
                    ? [.. it.ComboSelections.Select(c => c.Name ?? c.ItemId)]
                    : null,
                InputValues = it.InputValues is { Count: > 0 }
                    ? [.. it.InputValues.Select(v => new KitchenInput(v.Label, v.Value))]
                    : null,
                WeightGramsActual = jitem["weightGramsActual"] is System.Text.Json.Nodes.JsonValue w && w.TryGetValue(out double wd)
                    ? wd : null,
                Tags = allergens, // allergen codes, like the web (itemAllergensOf)
                AllergenCodes = allergens,
                Note = it.Note,
                GuestNo = it.GuestNo,
                Course = it.Course,
                CategoryId = menu.CategoryOf.TryGetValue(it.ItemId, out var cat) ? cat : null,
                // sub-lines (combo/modifier/weight) are top-level LINES, so
                // their button print gestures work.
                ParentLineId = it.ParentLineId, // station folding keeps children with a shown parent
            });
        }
        // The collected items go to KitchenCanonLines.From with the locale, and its result is
        // returned unchanged.
        return KitchenCanonLines.From(items, locale);
    }

    /// <summary>cartTouchedLineIds: the snapshot edits not yet sent, built from the
    /// commands the POST carried, with the cancel flag set when an order command cancels.</summary>
    public static PosKitchenTouched Touched(IEnumerable<SignalCommand> sent)
    {
        // Line ids are compared ordinally, matching the ordinal sets used elsewhere in this class.
        HashSet<string> ids = new(StringComparer.Ordinal);
        bool cancelled = false;
        foreach (SignalCommand c in sent)
        {
            // Commands aimed at anything other than an order are ignored.
            if (c.Target is not SignalTarget.Order order) continue;
            JsonObject payload = c.Payload;
            // One command with status "cancelled" marks the whole result as cancelled, whatever
            // the other commands contain.
            if (PosKitchenSignals.Str(payload, "status") == "cancelled") cancelled = true;
            // Item line ids are read only from "create" commands. itemChanges line ids are read
            // for every order action.
            if (order.Action == "create" && payload["items"] is System.Text.Json.Nodes.JsonArray items)
            {
                foreach (JsonObject i in items.OfType<JsonObject>())
                    if (PosKitchenSignals.Str(i, "lineId") is { } k) ids.Add(k);
            }
            if (payload["itemChanges"] is System.Text.Json.Nodes.JsonArray changes)
            {
                foreach (JsonObject ch in changes.OfType<JsonObject>())
                    if (PosKitchenSignals.Str(ch, "lineId") is { } k) ids.Add(k);
            }
        }
        return new PosKitchenTouched(ids, cancelled);
    }

    /// <summary>touchedLines: the touched lines, the other sent lines at their printed
    /// quantity, plus the ledger base (see <see cref="WithLedgerBase"/>); all lines when unsafe.</summary>
    public static List<KitchenTicketLine> TouchedOnly(
        IReadOnlyList<KitchenTicketLine> lines, PosKitchenTouched touched,
        JsMap<KitchenLedgerLine> sent, IReadOnlySet<string> deleted)
    {
        // With All set, the lines are returned unfiltered and no ledger base is appended.
        if (touched.All) return [.. lines]; // payload unsafe: fall back to all
        List<KitchenTicketLine> result = [];
        foreach (KitchenTicketLine l in lines)
        {
            // Untouched lines already in the ledger come back at their printed quantity,
            // uncancelled; lines never sent are dropped. Example: touched A with Qty 3 stays 3,
            // and untouched B with ledger Q 1 appears with Qty 1.
            if (touched.LineIds.Contains(l.LineId)) result.Add(l);
            else if (sent.TryGetValue(l.LineId, out KitchenLedgerLine s)) result.Add(l with { Qty = s.Q, Cancelled = false });
        }
        // The ledger base then adds sent lines that are not in the current lines at all.
        return WithLedgerBase(result, sent, deleted);
    }

    /// <summary>
    /// Returns the ledger after a batch prints. If canon is missing or not past the batch's
    /// predecessor, the precomputed Next is cloned. Example: BatchNo 4 with canon.N 3 uses Next;
    /// canon.N 4 rebuilds from canon.
    /// </summary>
    public static JsMap<KitchenLedgerLine> AfterPaper(KitchenCanonEntry? canon, KitchenPendingBatch batch)
    {
        if (canon is null || canon.N <= batch.BatchNo - 1) return batch.Next.Clone();
        JsMap<KitchenLedgerLine> m = [];
        foreach (JsonObject l in canon.L)
        {
            string? id = PosKitchenSignals.Str(l, "id");
            if (id is null) continue;
            // A missing or non-numeric "q" becomes 0, and such entries are not kept in the ledger.
            double q = l["q"] is System.Text.Json.Nodes.JsonValue jq && jq.TryGetValue(out double d) ? d : 0;
            // The third ledger field is set only when "u" is the JSON literal true.
            bool held = l["u"] is System.Text.Json.Nodes.JsonValue u && u.GetValueKind() == System.Text.Json.JsonValueKind.True;
            if (q > 0) m[id] = new KitchenLedgerLine(q, PosKitchenSignals.Str(l, "nm") ?? "", held);
        }
        foreach (KitchenTicketLine line in batch.Lines)
        {
            // A line not yet in the ledger starts from quantity 0 and an empty name.
            m.TryGetValue(line.LineId, out KitchenLedgerLine old);
            // The unstable flag comes from the Next entry when one exists, otherwise from the
            // line's own UnstableId.
            bool unstable = batch.Next.TryGetValue(line.LineId, out var next) ? next.U : line.UnstableId;
            // Quantities add up and go through Round3. Example: old Q 1.5 plus Qty 1 gives 2.5. An
            // empty line name keeps the older name.
            m[line.LineId] = new KitchenLedgerLine(
                KitchenJs.Round3((old?.Q ?? 0) + line.Qty),
                line.Name.Length > 0 ? line.Name : old?.Nm ?? "",
                unstable);
        }
        foreach (KitchenTicketLine v in batch.Voids)
        {
            // A void for a line absent from the ledger changes nothing.
            if (!m.TryGetValue(v.LineId, out KitchenLedgerLine ex)) continue;
            double left = KitchenJs.Round3(ex.Q - v.Qty);
            // Example: Q 2 with a void of 2 leaves 0, so the entry is removed rather than stored
            // at zero.
            if (left > 0) m[v.LineId] = ex with { Q = left }; else m.Remove(v.LineId);
        }
        return m;
    }

    /// <summary>withLedgerBase (kitchen-printing.mjs): append every sent, still-active
    /// canon line the batch doesn't touch at its full printed quantity.</summary>
    public static List<KitchenTicketLine> WithLedgerBase(
        IReadOnlyList<KitchenTicketLine> lines, JsMap<KitchenLedgerLine> sent, IReadOnlySet<string> deleted)
    {
        // The input is copied, so the caller's list is never modified.
        List<KitchenTicketLine> result = [.. lines];
        HashSet<string> ids = new(lines.Select(l => l.LineId), StringComparer.Ordinal);
        foreach (var (id, s) in sent)
        {
            // Sent lines are skipped when they are already present, deleted, or have the U flag
            // set.
            if (ids.Contains(id) || deleted.Contains(id) || s.U) continue;
            // Base lines carry only id, name and quantity. All other ticket fields keep their
            // defaults.
            result.Add(new KitchenTicketLine { LineId = id, Name = s.Nm, Qty = s.Q });
        }
        return result;
    }

    /// <summary>commonTicketData: the order-level ticket header fields, integer guests
    /// (a number &gt;= 1 and &lt; 10000, floored).</summary>
    public static KitchenTicketData Common(PosKitchenOrder order, string orderId, KitchenTicketLabels labels, string locale)
    {
        // Any JSON value is accepted as the number. A string loses its quotes; a number such as 42
        // becomes "42".
        string? num = order.Fields["orderNumber"] is System.Text.Json.Nodes.JsonValue nv ? nv.ToJsonString().Trim('"') : null;
        bool rush = order.Fields["kitchenRush"] is System.Text.Json.Nodes.JsonValue r && r.GetValueKind() == System.Text.Json.JsonValueKind.True;
        int? guests = null;
        // Only JSON numbers are read. Example: 2.7 becomes 2, while 0.5 or 10000 leave the guest
        // count null.
        if (order.Fields["guests"] is System.Text.Json.Nodes.JsonValue gv &&
            gv.GetValueKind() == System.Text.Json.JsonValueKind.Number &&
            double.TryParse(gv.ToJsonString(), NumberStyles.Float, CultureInfo.InvariantCulture, out double gd) &&
            gd >= 1 && gd < 10000)
        {
            guests = (int)Math.Floor(gd);
        }
        return new KitchenTicketData
        {
            OrderNumber = !string.IsNullOrEmpty(num) && num != "0"
                ? num!
                : orderId[^Math.Min(6, orderId.Length)..].ToUpperInvariant(),
            TableName = Dv(order.Str("qrCodeName")) ?? Dv(order.Str("tableName")),
            TabName = Dv(order.Str("tabName")),
            WaiterName = Dv(order.Str("waiterName")),
            Labels = labels,
            Locale = locale,
            Rush = rush,
            GuestCount = guests,
        };
    }

    /// <summary>posKitchenPaperOf: the resolved document's effective paper settings, or none.</summary>
    public static KitchenPaperSettings PaperOf(PrintDocResolved? r) =>
        r is null ? KitchenPaperSettings.None : KitchenPaperSettings.FromEffective(r.Effective.ToJson(), r.Provenance);

    /// <summary>jobsForPosStations: one kitchen job per printer station.</summary>
    public static List<PosKitchenJob> Jobs(
        Settings s, string locationId, IReadOnlyList<KitchenTicketLine> lines,
        KitchenTicketData common, string printOnSave, KitchenPrintTarget? receipt, string receiptStationName,
        DateTime localNow, long nowMs,
        Func<string, KitchenPaperSettings?>? paper = null)
    {
        // PlanOf is given only the stations that have a printer on this device.
        List<(KitchenStation Station, KitchenStationPrinter Printer)> stations = PosStations(s, locationId, nowMs);
        PosKitchenPlanKind plan = PlanOf(printOnSave, stations.Count);
        if (plan == PosKitchenPlanKind.None) return [];
        // The receipt plan yields one job holding every line, with headline "changes" and the
        // "kitchen.order-copy" paper. The receipt target passes through, even when null.
        if (plan == PosKitchenPlanKind.Receipt)
        {
            return
            [
                new PosKitchenJob("pos-receipt", receiptStationName, lines,
                    common with { StationName = receiptStationName, Headline = "changes",
                        Paper = paper?.Invoke("kitchen.order-copy") }, receipt),
            ];
        }

        // The "kitchen.ticket" paper is looked up once and shared by every station job.
        KitchenPaperSettings? p = paper?.Invoke("kitchen.ticket");
        List<KitchenStation> all = StationsOf(s, locationId);
        // Activity and routing use all of the location's stations, not just those with a printer
        // here.
        KitchenStationActivity activity = KitchenStations.Activity(all, s.StationSets, locationId, localNow);
        List<PosKitchenJob> jobs = [];
        foreach (var (st, printer) in stations)
        {
            List<KitchenTicketLine> stationLines = KitchenStations.PrintLines(st, all, activity, lines);
            // Only an off station with no lines is dropped. An off station that still has lines
            // gets a job.
            if (activity.Off.ContainsKey(st.Id) && stationLines.Count == 0) continue;
            // The also-in-order list is built only when the paper settings enable it for this
            // printer's OtherStations. It is built from every line, cancelled ones included.
            List<KitchenAlsoLine> also = (p ?? KitchenPaperSettings.None).OtherStationsOn(printer.OtherStations)
                ? KitchenTicket.AlsoInOrderLines(lines.Select(l => new KitchenTicket.AlsoSource(l.Name, l.Qty, l.CategoryId, l.Cancelled)), st, all)
                : [];
            jobs.Add(new PosKitchenJob(st.Id, st.Name, stationLines,
                common with
                {
                    StationName = st.Name, Width = printer.Width, Codepage = printer.Codepage,
                    AlsoInOrder = also.Count > 0 ? also : null, Paper = p,
                },
                KitchenPrintTarget.For(printer)));
        }
        return jobs;
    }

    /// <summary>reprintBatches per this device's station printer (skip station-off,
    /// empty stations), with the ticket-reprint paper setting.</summary>
    public static List<(PosKitchenJob Job, string OpId, KitchenDocument Doc)> Reprints(
        Settings s, string locationId, string orderId, int n, IReadOnlyList<KitchenTicketLine> lines,
        KitchenTicketData common, DateTime localNow, long nowMs,
        Func<string, KitchenPaperSettings?>? paper = null)
    {
        List<KitchenStation> all = StationsOf(s, locationId);
        // Reprints use the "kitchen.reprint" paper key, not "kitchen.ticket".
        KitchenPaperSettings? p = paper?.Invoke("kitchen.reprint");
        KitchenStationActivity activity = KitchenStations.Activity(all, s.StationSets, locationId, localNow);
        List<(PosKitchenJob, string, KitchenDocument)> result = [];
        foreach (var (st, printer) in PosStations(s, locationId, nowMs))
        {
            // Unlike Jobs, a station that is off is skipped here even when it has lines.
            if (activity.Off.ContainsKey(st.Id)) continue;
            List<KitchenTicketLine> stationLines = KitchenStations.PrintLines(st, all, activity, lines);
            KitchenTicketData data = common with
            {
                StationName = st.Name, Width = printer.Width, Codepage = printer.Codepage,
                Paper = p,
            };
            // A null reprint document means this station gets no entry in the result.
            KitchenDocument? doc = KitchenTicket.BuildReprint(data, stationLines);
            if (doc is null) continue;
            // Each reprint's op id is derived from the order id, n and the station id.
            result.Add((new PosKitchenJob(st.Id, st.Name, stationLines, data, KitchenPrintTarget.For(printer)),
                KitchenTicket.ReprintOpId(orderId, n, st.Id),
                doc));
        }
        return result;
    }

    /// <summary>kitchenExpoData: every ticket line with its routing station (null = none),
    /// stations in routing order, no ticket header (one slip per batch).</summary>
    public static KitchenExpoData? Expo(
        Settings s, string locationId, IReadOnlyList<KitchenTicketLine> lines,
        KitchenTicketData common, DateTime localNow, KitchenPaperSettings? paper)
    {
        // Cancelled and zero-quantity lines are left off the expo slip, and with none left there
        // is no slip.
        List<KitchenTicketLine> active = lines.Where(l => !l.Cancelled && l.Qty > 0).ToList();
        if (active.Count == 0) return null;
        List<KitchenStation> all = StationsOf(s, locationId);
        KitchenStationActivity activity = KitchenStations.Activity(all, s.StationSets, locationId, localNow);
        // Only stations with category ids count as routing stations. A line that matches several
        // takes the first station in settings order, because TryAdd keeps the first.
        List<KitchenStation> routed = all.Where(st => st.CategoryIds.Count > 0).ToList();
        Dictionary<string, string> stationOf = new(StringComparer.Ordinal);
        foreach (KitchenStation st in routed)
            foreach (KitchenTicketLine l in KitchenStations.PrintLines(st, all, activity, active))
                stationOf.TryAdd(l.LineId, st.Name);
        return new KitchenExpoData
        {
            OrderNumber = common.OrderNumber, TableName = common.TableName, TabName = common.TabName,
            WaiterName = common.WaiterName, Rush = common.Rush,
            Lines = [.. active.Select(l => new KitchenExpoLine(l with { NoPrint = false }, stationOf.GetValueOrDefault(l.LineId), l.NoPrint))],
            StationOrder = routed.Count > 0 ? [.. routed.Select(st => st.Name)] : null,
            Locale = common.Locale, Paper = paper,
        };
    }

    /// <summary>jobBodyJson's print body: {document, opId, role (+ deviceId +
    /// intent)}. The relay's deviceId is the client's CONNECTION id (stations map),
    /// the LAN one this terminal's slug.</summary>
    public static JsonObject PrintBody(KitchenDocument doc, string opId, string role, string deviceId)
    {
        // Every body carries the document, opId and role.
        JsonObject body = new()
        {
            ["document"] = doc.ToJson(),
            ["opId"] = opId,
            ["role"] = role,
        };
        // deviceId and intent are omitted when empty, rather than sent as empty strings.
        if (!string.IsNullOrEmpty(deviceId)) body["deviceId"] = deviceId;
        if (!string.IsNullOrEmpty(doc.Kind)) body["intent"] = doc.Kind;
        return body;
    }

    /// <summary>kitchenResultState (relay): queued / printed / failed.</summary>
    public static (string State, string? Note) FromRelay(JsonNode data)
    {
        if (data is JsonObject r)
        {
            // Checks run in order: queued first, then a non-empty error, then ok false. Example:
            // {"ok":false,"error":"jam"} gives failed with "jam". A non-object reply, or one with
            // none of these, counts as printed.
            if (r["queued"] is System.Text.Json.Nodes.JsonValue q && q.TryGetValue(out bool qb) && qb)
                return ("queued", null);
            if (PosKitchenSignals.Str(r, "error") is { Length: > 0 } err) return ("failed", err);
            if (r["ok"] is System.Text.Json.Nodes.JsonValue o && o.TryGetValue(out bool ok) && !ok)
                return ("failed", "relay: not ok");
        }
        return ("printed", null);
    }

    /// <summary>kitchenResultState (LAN): the job action → printed/queued/failed;
    /// null for Unreachable or no outcome (the caller enqueues).</summary>
    public static (string State, string? Note)? FromLan(LanPrintOutcome lan) => lan switch
    {
        null or LanPrintOutcome.Unreachable => null,
        LanPrintOutcome.Printed or LanPrintOutcome.Deduped => ("printed", null),
        LanPrintOutcome.Queued => ("queued", null),
        LanPrintOutcome.NoPrinter => ("failed", "no printer"),
        LanPrintOutcome.RouteUnsupported r => ("failed", r.Detail),
        LanPrintOutcome.Failed f => ("failed", f.Error),
        _ => ("failed", "unknown"),
    };

    /// <summary>
    /// Blank or whitespace text becomes null; anything else is trimmed.
    /// </summary>
    internal static string? Dv(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();
}
