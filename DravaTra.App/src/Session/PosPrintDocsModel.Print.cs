/*
 * Covers the fiscal registers, the preview and the test print of the print-docs editor. Registers
 * are fetched once into Kkts, and FiscalWarning reads that list together with _kktsSure. Preview
 * builds its lines top to bottom: feed, top image, top codes, header, sample body, footer, bottom
 * codes, bottom image, feed. It then gives unsized lines the base size and lets PrintDocPaper
 * decorate the result. TestPrintAsync prints that preview, or a sample label, through RouteAsync,
 * which tries the fiscal register, then the document's own printer or group, then this register's
 * printer by role, and shows the answer as a banner.
 */
using System.Globalization;
using System.Text.Json.Nodes;
using DravaTra.Money;
using DravaTra.Print;
using DravaTra.Service.LabelPrint;
using DravaTra.Taking;
using Garvora.Core.Models;
using Garvora.Orders.Bill;

namespace DravaTra.App.Session;

public sealed partial class PosPrintDocsModel
{
    /// <summary>
    /// Blocks a second fetch while one is awaiting; together with a non-null Kkts it keeps
    /// LoadKktsAsync to one successful ask.
    /// </summary>
    private bool _kktsLoading;
    /// <summary>
    /// Whether the fetched list is certain; FiscalWarning reports "none" or "missing" only when it
    /// is, so an uncertain list raises no false alarm.
    /// </summary>
    private bool _kktsSure;

    public FiscalPrintTexts FiscalTexts => FiscalPrintTexts.Of(_p.Locale());

    /// <summary>The location's fiscal registers; null until asked (<see cref="LoadKktsAsync"/>).</summary>
    public IReadOnlyList<FiscalKkt>? Kkts { get; private set; }

    /// <summary>Whether the open document may print on the fiscal register.</summary>
    public bool FiscalAllowed() => Doc?.FiscalAllowed == true;

    /// <summary>The fiscal register the document prints on; null when it prints elsewhere.</summary>
    public PrintDocPrinter? FiscalSelected() => Effective()?.Printer is { Mode: "fiscal" } p ? p : null;

    /// <summary>Asks once for the location's fiscal registers.</summary>
    public async Task LoadKktsAsync(CancellationToken ct)
    {
        if (_kktsLoading || Kkts is not null) return;
        // With no register source or no location the list becomes empty without being marked sure,
        // so the UI stops waiting and no "none" warning shows.
        if (_p.Kkts is null || Loc is not { } loc)
        {
            Kkts = [];
            Raise();
            return;
        }
        _kktsLoading = true;
        try
        {
            // On cancellation the method returns before Raise and Kkts stays null, so a later call
            // asks again; any other error leaves an empty, unsure list that is never re-fetched
            // here.
            var (list, sure) = await _p.Kkts(loc, ct);
            (Kkts, _kktsSure) = (list, sure);
        }
        catch (OperationCanceledException) { return; }
        catch (Exception) { (Kkts, _kktsSure) = ([], false); }
        finally { _kktsLoading = false; }
        Raise();
    }

    /// <summary>What may stop the fiscal print: no register, the chosen one missing or offline, or several to choose from.</summary>
    public string? FiscalWarning()
    {
        // No fiscal printer chosen, or registers not loaded yet, means nothing to warn about.
        if (FiscalSelected() is not { } p || Kkts is not { } kkts) return null;
        if (kkts.Count == 0) return _kktsSure ? W("fiscal.none") : null;
        // An unnamed register leaves the choice to the location: fine with one register, but with
        // two or more "fiscal.many" asks the user to pick.
        if (p.DeviceId is null) return kkts.Count > 1 ? W("fiscal.many") : null;
        // A named register absent from the list is reported only when the list is sure; otherwise
        // it may just not have come back.
        if (kkts.FirstOrDefault(k => k.DeviceId == p.DeviceId) is not { } kkt)
            return _kktsSure ? W("fiscal.missing").Replace("{name}", p.Name ?? p.DeviceId) : null;
        return kkt.Offline ? W("fiscal.offline").Replace("{name}", kkt.Name) : null;
    }

    /// <summary>The tape width the preview shows: the chosen one, else the register's paper, else 80 mm.</summary>
    public int PreviewMm() => Ui.PreviewMm ?? Ui.PaperDraft?.Width ?? 80;

    /// <summary>
    /// The paper draft's column count wins; otherwise 58 mm or less gives 32 columns and anything
    /// wider 42, e.g. the default 80 mm preview gives 42.
    /// </summary>
    private int Columns(int mm) => Ui.PaperDraft?.Columns ?? (mm <= 58 ? 32 : 42);

    private string Currency => Loc is { } loc ? _p.LocationInfo(loc).Brand2 : "";

    private string LocationName => Loc is { } loc ? _p.LocationInfo(loc).Outlet : "";

    /// <summary>
    /// Invariant culture keeps the sample date in the same fixed form whatever the UI language.
    /// </summary>
    private string Now => _p.Now().ToString("dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture);

    /// <summary>
    /// The open document printed with sample content under the settings in force (draft included): images, codes,
    /// header and footer for the channel (markup read when on), its blocks, sizes and width.
    /// </summary>
    public PrintDocument? Preview()
    {
        // Both the open document's definition and its resolved settings are needed; without either
        // there is nothing to preview.
        if (Doc is not { } def || Resolved() is not { } r) return null;
        var eff = r.Effective;
        // The sample values with this location and the current time; every code and text line is
        // filled from this copy.
        var vars = Sample with { LocationId = Loc ?? "", LocationName = LocationName, Time = Now };
        var markup = Bool(Eff["markup"]) == true;
        var lines = new List<PrintLine>();
        void Image(string? reference)
        {
            if (ImagePng(reference) is { } png) lines.Add(new PrintLine { Type = "image", Image = png, Align = "center" });
        }
        void Code(string place)
        {
            foreach (var c in Codes().Where(c => c.Place == place))
            {
                // Barcodes print as code128, the same symbology CodeError checks; codes without an
                // alignment are centred.
                lines.Add(new PrintLine { Type = c.Kind, Code = vars.Fill(c.Value), Symbology = c.Kind == "barcode" ? "code128" : null, Align = c.Align ?? "center" });
                if (c.Caption is { Length: > 0 } cap) lines.Add(new PrintLine { Type = "text", Text = vars.Fill(cap), Align = c.Align ?? "center" });
            }
        }
        void AddText(IReadOnlyList<string> text, string part)
        {
            foreach (var line in text.Select(t => Markup(vars.Fill(t), markup)))
                lines.Add(line with { Size = Big(FontPartValue(part)) ?? line.Size });
        }
        if (eff.V2Fields.FeedTop is > 0 and var top) lines.Add(new PrintLine { Type = "feed", Count = top });
        Image(eff.Images.Top);
        Code("top");
        var (head, foot) = PosPrintDocResolver.Texts(eff, Ui.Channel);
        AddText(head, "header");
        lines.AddRange(Body(def, eff, PosPrintDocPaper.FromResolved(r, _file, Ui.Channel)));
        AddText(foot, "footer");
        Code("bottom");
        Image(eff.Images.Bottom);
        if (eff.FeedBottom is > 0 and var bottom) lines.Add(new PrintLine { Type = "feed", Count = bottom });
        var size = Big(eff.Font.Size);
        // Only text and column lines still without a size take the document's base size, so sizes
        // set by tags, parts or items stay.
        var doc = new PrintDocument([.. lines.Select(l => l.Size is null && l.Type is "text" or "cols" ? l with { Size = size } : l)], Columns(PreviewMm()));
        return PrintDocPaper.Decorate(doc, PosPrintDocPaper.FromResolved(r, _file, Ui.Channel), FiscalSelected() is not null, null);
    }

    /// <summary>
    /// "large" and "xl" both map to double size (2); every other value gives null, the printer's
    /// normal size.
    /// </summary>
    private static int? Big(string? size) => size is "large" or "xl" ? 2 : null;

    /// <summary>A line with its leading tags read: <c>[c] [l] [r]</c> align, <c>[b]</c> bold, <c>[2]</c> double, <c>[line]</c> a rule.</summary>
    private static PrintLine Markup(string text, bool on)
    {
        var line = new PrintLine { Type = "text", Text = text };
        // Each pass strips one leading tag, so "[c][b]Total" becomes centred, bold "Total"; with
        // markup off the text is left untouched.
        while (on && line.Text is ['[', ..] t && t.IndexOf(']') is > 0 and var end)
        {
            var rest = t[(end + 1)..].TrimStart();
            line = t[1..end] switch
            {
                "c" => line with { Align = "center", Text = rest },
                "l" => line with { Align = "left", Text = rest },
                "r" => line with { Align = "right", Text = rest },
                "b" => line with { Bold = true, Text = rest },
                "2" => line with { Size = 2, Text = rest },
                "line" => new PrintLine { Type = "rule" },
                _ => line with { Text = t, Type = "text" },
            };
            // A rule drops the rest of the text, and an unknown tag such as "[x]" restores the
            // text unchanged; either ends the loop.
            if (line.Type == "rule" || line.Text == t) break;
        }
        return line;
    }

    /// <summary>The document's own sample content: the money papers through their own builders, the rest by their blocks.</summary>
    private IEnumerable<PrintLine> Body(PrintDocDef def, PrintDocEffective eff, PrintDocApplied ap)
    {
        // Money papers use their own builders only when the money texts are available; the day
        // summary's numbers agree: cash 42.5 plus card 118 is the gross 160.5, and float 100 plus
        // cash 42.5 is the expected 142.5.
        var money = _p.Money?.Invoke();
        string M(double v) => BillMoney.Format(v, Currency);
        var item = W("sample.item1");
        if (money is not null && def.Kind == "money.day-summary")
            return CashSlips.CashReport(LocationName, false, new CashReport
            {
                Cashier = new StaffIdentity("sample", W("sample.waiter"), null), OpenedAt = Now, OpeningFloat = 100,
                Cash = new CashReportLine(3, 42.5), Card = new CashReportLine(5, 118), OrdersCount = 8, GrossSales = 160.5, ExpectedCash = 142.5,
            }, money.Report, Currency, t => t, ap).Lines;
        if (money is not null && def.Kind == "money.writeoff")
            return PosWriteoff.Blank(LocationName, "W-1", [new PosWriteoffItem("1", "1", item, null, 2)], W("sample.reason"), money.Writeoff,
                Now, null, W("sample.waiter"), null, Columns(PreviewMm()), ap).Lines;
        var paper = _p.Paper?.Invoke();
        var items = Big(eff.Font.Items);
        // The ids of the document's blocks that are switched on under the settings in force.
        var on = def.Blocks.Where(b => eff.Block(b.Id)).Select(b => b.Id).ToHashSet();
        PrintLine Cols(string left, string right, int? size = null) => new() { Type = "cols", Left = left, Right = right, Size = size };
        var body = new List<PrintLine>();
        if (on.Contains("logo") && LogoPng is { } logo) body.Add(new PrintLine { Type = "image", Image = logo, Align = "center" });
        body.Add(new PrintLine { Type = "text", Text = Title(def.Title), Align = "center", Bold = true, Size = 2 });
        if (on.Contains("requisites")) body.Add(new PrintLine { Type = "text", Text = LocationName, Align = "center" });
        body.Add(Cols(paper?.DateLabel ?? W("sample.date"), Now));
        // Only these five info blocks print as a caption-and-value row, each with a fixed sample
        // value.
        foreach (var b in def.Blocks.Where(b => on.Contains(b.Id) && b.Id is "table" or "waiter" or "customer" or "phone" or "course"))
            body.Add(Cols(Title(b.Title), b.Id switch
            {
                "table" => "5", "waiter" or "customer" => W("sample.waiter"), "phone" => "+995 555 00 00 00", _ => "1",
            }));
        body.Add(new PrintLine { Type = "rule" });
        body.Add(Cols("2 × " + item, M(7), items));
        if (on.Contains("modifiers")) body.Add(new PrintLine { Type = "text", Text = "  + " + W("sample.modifier") });
        body.Add(Cols(W("sample.item2"), M(3.5), items));
        if (on.Contains("notes")) body.Add(new PrintLine { Type = "text", Text = "  ! " + W("sample.note") });
        body.Add(new PrintLine { Type = "rule" });
        // The set only holds ids from def.Blocks, so the lookup here always finds the discounts
        // block.
        if (on.Contains("discounts")) body.Add(Cols(paper?.Discount ?? Title(def.Blocks.First(b => b.Id == "discounts").Title), M(-1)));
        // The total matches the items: 7 + 3.5 = 10.5, or 9.5 after the −1 discount.
        body.Add(Cols(paper?.Total ?? W("sample.total"), M(on.Contains("discounts") ? 9.5 : 10.5), Big(FontPartValue("totals"))) with { Bold = true });
        // Either a qr or a map block adds one sample QR built from the sample order number.
        if (on.Contains("qr") || on.Contains("map")) body.Add(new PrintLine { Type = "qr", Code = "https://example.com/" + Sample.OrderNumber, Align = "center" });
        return body;
    }

    /// <summary>
    /// Prints the preview (a label: a sample label) where the document would print: its register, its printer or
    /// group, else this register's printer by role. The answer shows as a banner.
    /// </summary>
    public async Task TestPrintAsync()
    {
        // Ignored while another action runs, with no document kind or with no location.
        if (Ui.Busy || Ui.Kind is not { } kind || Loc is not { } loc) return;
        // With a label selected the sample label is printed instead of the preview.
        var doc = LabelSelected ? PosLabelSheet.ThermalDocument(SampleLabel(LabelSettings()), LabelSettings()) : Preview();
        if (doc is null || Resolved() is not { } r) return;
        Set(Ui with { Busy = true });
        PrecheckOutcome outcome;
        // Any failure other than cancellation becomes a Failed outcome carrying the exception's
        // message, so the banner can show it.
        try { outcome = await RouteAsync(loc, kind, doc, r); }
        catch (Exception e) when (e is not OperationCanceledException) { outcome = new PrecheckOutcome.Failed(e.Message); }
        var (banner, text) = outcome switch
        {
            PrecheckOutcome.Printed or PrecheckOutcome.Fiscal => (PrintDocsBanner.TestOk, null),
            PrecheckOutcome.Queued => (PrintDocsBanner.TestQueued, null),
            PrecheckOutcome.Failed f => (PrintDocsBanner.TestFailed, f.Reason),
            _ => (PrintDocsBanner.TestFailed, (string?)null),
        };
        // The banner and clearing Busy go into the same state update.
        Banner(banner, text, Ui with { Busy = false });
    }

    private async Task<PrecheckOutcome> RouteAsync(string loc, string kind, PrintDocument doc, PrintDocResolved r)
    {
        var ct = CancellationToken.None;
        var p = r.Effective.Printer;
        // A fiscal printer is used only for documents; a selected label falls through to the
        // printer routes below.
        if (p.Mode == "fiscal" && !LabelSelected)
        {
            // A register not named leaves the choice to the location.
            return _p.TestPrintFiscal is null || !FiscalAllowed()
                ? new PrecheckOutcome.Failed(FiscalTexts.NotAllowed)
                : await _p.TestPrintFiscal(loc, doc, kind, new FiscalPrintTarget(p.DeviceId, p.BridgeId, p.Name), ct);
        }
        // For "device" and "group" modes the printer resolved for the paper is used directly.
        var own = p.Mode is "device" or "group" ? PosPrintDocPaper.FromResolved(r, _file, Ui.Channel).Printer : null;
        if (own is not null) return await _p.TestPrint(loc, doc, own, "test", ct);
        // Without a printer on this register there is no fallback and the test fails.
        if (_p.DevicePrinter(loc) is not { } here) return new PrecheckOutcome.Failed(W("noPrinter"));
        // Kitchen documents go to the kitchen printer role and all others to the receipt printer;
        // without a by-role hook, this register's printer is used directly.
        var role = Doc?.Group == "kitchen" ? "kitchen_printer" : "receipt_printer";
        return _p.TestPrintByRole is { } byRole
            ? await byRole(loc, doc, here, role, ct)
            : await _p.TestPrint(loc, doc, here, "test", ct);
    }
}
