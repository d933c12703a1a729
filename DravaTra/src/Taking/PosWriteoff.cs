using System.Globalization;
using System.Text.Json.Nodes;
using DravaTra.Money;
using Garvora.Core.Support;
using Garvora.Orders.Bill;
using Garvora.Orders.Taking;

namespace DravaTra.Taking;

/// <summary>
/// Writing off the ticket's unsent lines (spoilage, breakage, staff meal …) without a sale: when it is allowed, the
/// lines, the request the money API takes, and the paper blank.
/// </summary>
public static class PosWriteoff
{
    /// <summary>The reason codes in the order the chips show.</summary>
    public static IReadOnlyList<string> Reasons { get; } = ["spoilage", "waste", "breakage", "staff_meal", "tasting", "shortage", "other"];

    /// <summary>Why a write-off cannot start: an order is open on the ticket, or there is nothing to write off; null when it can.</summary>
    public static PosWriteoffBlock? Block(bool orderSelected, IReadOnlyList<TicketLine> lines) =>
        orderSelected ? PosWriteoffBlock.OrderSelected : lines.Count == 0 ? PosWriteoffBlock.Empty : null;

    /// <summary>The lines to write off (companion lines follow their owner and are left out).</summary>
    public static IReadOnlyList<PosWriteoffItem> Items(IReadOnlyList<TicketLine> lines) =>
        [.. lines.Where(l => !l.IsCompanion && l.Quantity > 0)
            .Select(l => new PosWriteoffItem(l.LineId, l.ItemId, l.LineName ?? l.Name, l.OptionsText() is { Length: > 0 } o ? o : null, l.Quantity))];

    /// <summary>A write-off needs a manager unless the operator may void.</summary>
    public static bool NeedsApproval(RolePermissions? permissions) => permissions is not { CanVoid: true };

    /// <summary>"2" or "0.35".</summary>
    public static string Qty(double quantity) => quantity.ToString("0.###", CultureInfo.InvariantCulture);

    /// <summary>"Burger × 2, Tea × 1" — the first three lines, then "…".</summary>
    public static string Summary(IReadOnlyList<PosWriteoffItem> items) =>
        string.Join(", ", items.Take(3).Select(i => i.ItemName + " × " + Qty(i.Quantity))) + (items.Count > 3 ? ", …" : "");

    /// <summary>A new write-off id (it ties the request, the blank and its print).</summary>
    public static string NewId() => "wo-" + Guid.NewGuid().ToString("N");

    /// <summary>The print operation id of the write-off's blank.</summary>
    public static string BlankOpId(string writeoffId) => "print-" + writeoffId;

    /// <summary>The request for <c>POST /pos/writeoffs</c>.</summary>
    public static JsonObject RequestBody(string ownerId, string folder, string writeoffId, IReadOnlyList<PosWriteoffItem> items,
        PosWriteoffDraft draft, string? operatorTicket, string? operatorName, string? approvalTicket, string? approvedBy) => new()
    {
        ["ownerId"] = ownerId, ["folder"] = folder, ["writeoffId"] = writeoffId, ["reason"] = draft.Reason,
        ["note"] = string.IsNullOrWhiteSpace(draft.Note) ? null : draft.Note.Trim(),
        ["items"] = new JsonArray([.. items.Select(i => (JsonNode)new JsonObject
        {
            ["lineId"] = i.LineId, ["itemId"] = i.ItemId, ["name"] = i.ItemName, ["options"] = i.OptionsText, ["quantity"] = i.Quantity,
        })]),
        ["operatorTicket"] = operatorTicket, ["operatorName"] = operatorName,
        ["approvalTicket"] = approvalTicket, ["approvedBy"] = approvedBy,
        ["at"] = DateTimeOffset.UtcNow.ToString("O", CultureInfo.InvariantCulture),
    };

    /// <summary>The paper blank: title, place and time, the lines, the reason, note, employee, approver and the non-fiscal mark.</summary>
    public static PrintDocument Blank(string? locationName, string writeoffId, IReadOnlyList<PosWriteoffItem> items, string reasonLabel,
        PosWriteoffBlankLabels labels, string time, string? note, string employee, string? approvedBy, int width, PrintDocApplied applied)
    {
        var lines = new List<PrintLine>
        {
            new() { Type = "text", Text = labels.Title, Align = "center", Bold = true, Size = 2 },
            new() { Type = "text", Text = locationName, Align = "center" },
            new() { Type = "cols", Left = time, Right = writeoffId.Length > 11 ? writeoffId[^8..] : writeoffId },
            new() { Type = "rule" },
        };
        foreach (var i in items)
        {
            lines.Add(new PrintLine { Type = "cols", Left = i.ItemName, Right = "× " + Qty(i.Quantity) });
            if (i.OptionsText is { } o) lines.Add(new PrintLine { Type = "text", Text = "  " + o });
        }
        lines.Add(new PrintLine { Type = "rule" });
        lines.Add(new PrintLine { Type = "cols", Left = labels.Reason, Right = reasonLabel });
        if (!string.IsNullOrWhiteSpace(note) && applied.Blocks.GetValueOrDefault("note", true))
            lines.Add(new PrintLine { Type = "text", Text = labels.Note + ": " + note.Trim() });
        lines.Add(new PrintLine { Type = "cols", Left = labels.Employee, Right = employee });
        if (!string.IsNullOrWhiteSpace(approvedBy)) lines.Add(new PrintLine { Type = "cols", Left = labels.ApprovedBy, Right = approvedBy });
        lines.Add(new PrintLine { Type = "feed", Count = 1 });
        lines.Add(new PrintLine { Type = "text", Text = labels.NotFiscal, Align = "center" });
        return new PrintDocument(lines, width);
    }
}
