using System.IO;
using System.IO.Compression;
using System.Text.Json.Nodes;
using DravaTra.Money;
using DravaTra.Print;
using Garvora.Orders.Bill;
using Garvora.Print;
using Garvora.Print.Label;
using Garvora.Print.Render;
using Garvora.UI.Automation;

namespace DravaTra.App.Session;

public sealed partial class PosPrintDocsModel
{
    /// <summary>The text sizes from the smallest; "small" widens the line, "large" and "xl" print double size.</summary>
    public static IReadOnlyList<string> FontSizeSteps { get; } = ["small", "normal", "large", "xl"];

    /// <summary>The fiscal register chosen by the location (no device named).</summary>
    public static PrintDocPrinter FiscalHere { get; } = new("fiscal", null, null, null, null);

    public static PrintDocPrinter FiscalOf(FiscalKkt kkt) => new("fiscal", kkt.DeviceId, kkt.BridgeId, null, kkt.Name);

    /// <summary>The extra blocks papers honour, per document: the part they sit in and their default (null: the paper decides).</summary>
    private static readonly Dictionary<string, (string Id, string Part, bool? On)[]> Extra = new()
    {
        ["pos.precheck"] = [("billHeader", "header", false), ("brandingLines", "header", true), ("billCode", "footer", null), ("billFooter", "footer", false)],
        ["delivery.slip"] = [("items", "items", true), ("itemDetails", "items", true), ("route", "customer", true)],
        ["hotel.room-charge"] = [("guestLang", "customer", true)],
    };

    private static readonly PrintCodeVars Sample = new("A-42", "1024", 24.5, 25, "loc-1", "Garvora", "12:30");

    public void SetEnabled(bool on) => Put("enabled", on);

    public void SetCopies(int n) => Put("copies", Math.Clamp(n, PosPrintDocCatalog.Current.Limits.CopiesMin, PosPrintDocCatalog.Current.Limits.CopiesMax));

    public void SetItemsSize(string size) => Put("font.items", size);

    public void SetFontFace(string face) => Put("font.face", face);

    public void SetRotate(bool on) => Put("rotate", on ? 90 : 0);

    public void SetLang(bool second, string value) => Put(second ? "lang.second" : "lang.primary", value);

    public void SetAuto(string trigger, bool on) => Put("auto." + trigger, on);

    public void SetBlock(string id, bool on) => Put("blocks." + id, on);

    public void SetImage(bool bottom, string id) => Put(bottom ? "images.bottom" : "images.top", id);

    public void SetPrinter(PrintDocPrinter p) => Put("printer", new JsonObject
    {
        ["mode"] = p.Mode, ["deviceId"] = p.DeviceId, ["bridgeId"] = p.BridgeId, ["groupId"] = p.GroupId, ["name"] = p.Name,
    });

    /// <summary>A backup printer, or none (kept as <c>false</c> so it also overrides a wider level's).</summary>
    public void SetFallback(PrintDocFallback? fb) => Put("fallback", fb is null
        ? (JsonNode)false
        : new JsonObject { ["deviceId"] = fb.DeviceId, ["bridgeId"] = fb.BridgeId, ["name"] = fb.Name });

    public void SetBeep(bool? on) => Put("beep", on);

    public void SetDrawer(bool? on) => Put("drawer", on);

    public void SetMarkup(bool? on) => Put("markup", on);

    public void SetCut(string? cut) => Put("cut", cut);

    public void SetFeedTop(int? lines) => Put("feedTop", lines is { } n ? Math.Clamp(n, 0, 20) : null);

    public void SetFeedBottom(int? lines) => Put("feedBottom", lines is { } n ? Math.Clamp(n, 0, 20) : null);

    /// <summary>Minutes before a scheduled order's time that its kitchen ticket prints.</summary>
    public void SetPrepLead(int? minutes) => Put("prepLead", minutes is { } n ? Math.Clamp(n, 0, 240) : null);

    /// <summary>The register's paper width (kept for this register only); null: the printer's own.</summary>
    public void SetPaper(PrintDocsPaper? paper) => Set(Ui with { PaperDraft = paper ?? new PrintDocsPaper(null, null), Banner = null });

    public string FontSizeValue => Effective()?.Font.Size ?? "normal";

    public string FontSizeLabel => FontSizeValue switch
    {
        "small" => Texts.SizeSmall, "large" => Texts.SizeLarge, "xl" => Texts.SizeXl, _ => Texts.SizeNormal,
    };

    /// <summary>How many characters a line holds at the chosen size on the previewed paper.</summary>
    public string FontSizeHint
    {
        get
        {
            var cols = Columns(PreviewMm());
            cols = FontSizeValue is "large" or "xl" ? cols / 2 : FontSizeValue == "small" || Effective()?.Font.Face == "b" ? cols * 4 / 3 : cols;
            return W("perLine").Replace("{n}", cols.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
    }

    public bool CanStepFontSize(int delta) => (FontSizeSteps.ToList().IndexOf(FontSizeValue) + delta) is >= 0 and var i && i < FontSizeSteps.Count;

    public void StepFontSize(int delta)
    {
        if (CanStepFontSize(delta)) Put("font.size", FontSizeSteps[FontSizeSteps.ToList().IndexOf(FontSizeValue) + delta]);
    }

    public string? FontPartValue(string part) => Str(At(Eff, "font.parts." + part));

    public void SetFontPart(string part, string? size) => Put("font.parts." + part, size);

    /// <summary>The newer settings a document offers, by what it is and who prints it.</summary>
    public bool HasV2(string field) => Doc is { } d && field switch
    {
        "codes" or "markup" => d.Has("header") || d.Has("footer"),
        "feedTop" => d.Routing == "document",
        "fallback" or "beep" or "cut" => d.Routing == "document" && d.Has("printer"),
        "drawer" => d.Group == "pos",
        "kitchen" or "prepLead" => d.Kind == "kitchen.ticket",
        "autoWhen" => d.Has("auto") && d.Auto.Count > 0,
        _ => false,
    };

    public string V2FieldTitle(string field) => W("v2." + field);

    public string V2EnumText(string key) => W(key);

    public string EventTitle(string trigger) => W("event." + trigger);

    public string GroupTitle(string group) => W("group." + group);

    public IReadOnlyList<PrintDocV2BlockDef> V2Blocks() =>
        Ui.Kind is { } k && Extra.TryGetValue(k, out var list) ? [.. list.Select(b => new PrintDocV2BlockDef(b.Id, b.On))] : [];

    /// <summary>An extra block's caption and the part of the paper it sits in.</summary>
    public (string, string) V2BlockInfo(string id) =>
        (W("v2block." + id), Extra.Values.SelectMany(l => l).FirstOrDefault(b => b.Id == id).Part ?? "more");

    /// <summary>Whether the extra block prints: its setting, else its default (null: left to the paper).</summary>
    public bool? V2BlockValue(string id) =>
        Bool(At(Eff, "blocks." + id)) ?? V2Blocks().FirstOrDefault(b => b.Id == id)?.Default;

    public void SetV2Block(string id, bool? on) => Put("blocks." + id, on);

    public PrintDocKitchen KitchenValue => Eff["kitchen"] is JsonObject k
        ? new PrintDocKitchen(Str(k["sort"]), Str(k["split"]), Str(k["changes"]), Str(k["modifiers"]),
            Bool(k["mergeSame"]), Bool(k["cutByCourse"]), Bool(k["count"]))
        : new PrintDocKitchen();

    public void SetKitchen(Func<PrintDocKitchen, PrintDocKitchen> change)
    {
        var k = change(KitchenValue);
        var o = new JsonObject
        {
            ["sort"] = k.Sort, ["split"] = k.Split, ["changes"] = k.Changes, ["modifiers"] = k.Modifiers,
            ["mergeSame"] = k.MergeSame, ["cutByCourse"] = k.CutByCourse, ["count"] = k.Count,
        };
        foreach (var key in o.Where(p => p.Value is null).Select(p => p.Key).ToList()) o.Remove(key);
        Put("kitchen", o.Count == 0 ? null : o);
    }

    public PrintDocAutoWhen AutoWhenValue => Eff["autoWhen"] is JsonObject w
        ? new PrintDocAutoWhen(Names(w["channels"]), Names(w["payMethods"]), Bool(w["skipIfDigital"]), Bool(w["ask"]))
        : new PrintDocAutoWhen(null, null, null, null);

    private static IReadOnlyList<string>? Names(JsonNode? n) => (n as JsonArray)?.Select(Str).OfType<string>().ToList();

    /// <summary>Adds or removes an order channel (or, with <paramref name="pay"/>, a pay method) the auto print waits for; none listed: any.</summary>
    public void ToggleAutoWhen(bool pay, string value, bool on)
    {
        var w = AutoWhenValue;
        var list = (pay ? w.PayMethods : w.Channels)?.Where(x => x != value).ToList() ?? [];
        if (on) list.Add(value);
        WriteAutoWhen(pay ? w with { PayMethods = list.Count == 0 ? null : list } : w with { Channels = list.Count == 0 ? null : list });
    }

    public void SetAutoSkipDigital(bool? on) => WriteAutoWhen(AutoWhenValue with { SkipIfDigital = on });

    public void SetAutoAsk(bool? on) => WriteAutoWhen(AutoWhenValue with { Ask = on });

    private void WriteAutoWhen(PrintDocAutoWhen w)
    {
        var o = new JsonObject();
        if (w.Channels is { } c) o["channels"] = new JsonArray([.. c.Select(x => (JsonNode)x)]);
        if (w.PayMethods is { } p) o["payMethods"] = new JsonArray([.. p.Select(x => (JsonNode)x)]);
        if (w.SkipIfDigital is { } s) o["skipIfDigital"] = s;
        if (w.Ask is { } a) o["ask"] = a;
        Put("autoWhen", o.Count == 0 ? null : o);
    }

    private string ChannelTail => Ui.Channel is { } c ? "byChannel." + c + "." : "";

    /// <summary>The edited level's own header (footer) text for the chosen channel; null when the level sets none.</summary>
    public string? DraftText(bool footer) => At(Ui.Draft.Json, ChannelTail + (footer ? "footer" : "header")) switch
    {
        JsonArray a => string.Join("\n", a.Select(Str).OfType<string>()),
        JsonValue v when v.TryGetValue<string>(out var s) => s,
        _ => null,
    };

    public void SetText(bool footer, string text)
    {
        var max = PosPrintDocCatalog.Current.Limits.TextChars;
        Put(ChannelTail + (footer ? "footer" : "header"), text.Length > max ? text[..max] : text);
    }

    /// <summary>The codes printed for the chosen channel: its own, else the plain ones.</summary>
    public IReadOnlyList<PrintCode> Codes() =>
        ((Ui.Channel is { } c ? At(Eff, $"byChannel.{c}.codes") as JsonArray : null) ?? Eff["codes"] as JsonArray)?
        .OfType<JsonObject>()
        .Select(o => new PrintCode(Str(o["kind"]) ?? "qr", Str(o["value"]) ?? "", Str(o["place"]) ?? "bottom", Str(o["caption"]), Str(o["size"]), Str(o["align"])))
        .ToList() ?? [];

    private void WriteCodes(IEnumerable<PrintCode> codes) => Put(ChannelTail + "codes", new JsonArray([.. codes.Select(c => (JsonNode)new JsonObject
    {
        ["kind"] = c.Kind, ["value"] = c.Value, ["place"] = c.Place, ["caption"] = c.Caption, ["size"] = c.Size, ["align"] = c.Align,
    })]));

    public void EditCode(int index, Func<PrintCode, PrintCode> change) =>
        WriteCodes(Codes().Select((c, i) => i == index ? change(c) : c));

    public void RemoveCode(int index) => WriteCodes(Codes().Where((_, i) => i != index));

    public IEnumerable<(string, string)> CodePresets() => new[] { "bill", "order", "link" }.Select(id => (id, W("codePreset." + id)));

    /// <summary>Adds a ready code: the bill's barcode, the order's QR, or a QR link to fill in.</summary>
    public void AddCode(string presetId)
    {
        var codes = Codes();
        if (codes.Count >= PosPrintDocCatalog.Current.V2.CodesMax) return;
        WriteCodes([.. codes, presetId switch
        {
            "bill" => new PrintCode("barcode", "{billNumber}", "bottom"),
            "order" => new PrintCode("qr", "{orderNumber}", "bottom"),
            _ => new PrintCode("qr", "https://", "bottom", W("codePreset.link")),
        }]);
    }

    public string CodeKindTitle(string kind) => W("codeKind." + kind);

    /// <summary>The placeholders a code or text may hold, with what each becomes.</summary>
    public IEnumerable<(string, string)> CodeVars() =>
        new[] { "orderNumber", "billNumber", "orderTotal", "roundedOrderTotal", "locationId", "locationName", "time" }.Select(v => (v, W("var." + v)));

    public bool HasCodeErrors => HasV2("codes") && Codes().Any(c => CodeError(c) is not null);

    /// <summary>Why a code would not print (filled with sample values, it must encode); null when it prints.</summary>
    public static string? CodeError(PrintCode code)
    {
        var value = Sample.Fill(code.Value).Trim();
        var lang = System.Globalization.CultureInfo.CurrentUICulture.Name;
        if (value.Length == 0) return Wd["code.empty"].For(lang);
        if (code.Value.Length > PosPrintDocCatalog.Current.V2.CodeValueChars) return Wd["code.long"].For(lang);
        var ok = code.Kind == "barcode" ? Barcodes.Linear(value, Symbology.Code128) is not null : Barcodes.Qr(value) is not null;
        return ok ? null : Wd[code.Kind == "barcode" ? "code.barcode" : "code.qr"].For(lang);
    }

    /// <summary>Ready looks for a document with a font: each sets the listed settings.</summary>
    public IReadOnlyList<Preset> Presets() => Doc?.Has("font") == true
        ? [.. Looks.Select(p => new Preset(p.Key, W("preset." + p.Key), [.. p.Value.Select(v => v.Path)]))]
        : [];

    private static readonly Dictionary<string, (string Path, string Value)[]> Looks = new()
    {
        ["standard"] = [("font.size", "normal"), ("font.face", "a"), ("font.items", "normal")],
        ["compact"] = [("font.size", "small"), ("font.face", "b"), ("font.items", "normal")],
        ["large"] = [("font.size", "large"), ("font.face", "a"), ("font.items", "large")],
    };

    public void ApplyPreset(string id)
    {
        if (!Looks.TryGetValue(id, out var look)) return;
        foreach (var (path, value) in look) Put(path, value);
    }

    /// <summary>The location's logo (from its receipt appearance); null without one.</summary>
    private string? LogoPng => ReceiptBrandingParser.ParseAppearance((_file["appearance"] as JsonObject)?.ToJsonString()).LogoPng;

    public bool HasLogo => !string.IsNullOrEmpty(LogoPng);

    /// <summary>The uploaded images of the location's library: id and file name.</summary>
    public IEnumerable<(string, string)> Images() =>
        (_file["printDocs"]?["images"] as JsonObject ?? [])
        .Where(p => p.Key != "logo" && p.Value is JsonObject)
        .Select(p => (p.Key, Str(p.Value!["name"]) ?? p.Key));

    private string? ImagePng(string? reference) => reference switch
    {
        null or "none" => null,
        "logo" => LogoPng,
        _ => PosPrintDocResolver.Image(reference, _file, null).Png,
    };

    /// <summary>
    /// Puts a grey image (one byte a dot) into the location's library as PNG, at most 576 dots wide (the widest
    /// paper), and prints it on top. <paramref name="replace"/> overwrites the uploaded image now on top.
    /// </summary>
    public async Task PutImageAsync(int width, int height, byte[] gray, string name, bool replace)
    {
        if (Ui.Busy || Ui.Kind is null || !await UnlockAsync()) return;
        var current = Effective()?.Images.Top;
        var library = _file["printDocs"]?["images"] as JsonObject ?? [];
        var id = replace && current is not null && library[current] is JsonObject ? current : null;
        if (id is null && library.Count >= 12)
        {
            Banner(PrintDocsBanner.ImageLimit, null, Ui);
            return;
        }
        id ??= "img-" + _p.Now().ToUnixTimeMilliseconds().ToString(System.Globalization.CultureInfo.InvariantCulture);
        if (width > 576)
        {
            var (w, h) = (576, Math.Max(1, height * 576 / width));
            var small = new byte[w * h];
            for (var y = 0; y < h; y++)
                for (var x = 0; x < w; x++) small[y * w + x] = gray[y * height / h * width + x * width / w];
            (width, height, gray) = (w, h, small);
        }
        var path = "printDocs/images/" + id;
        var image = new JsonObject { ["png"] = Convert.ToBase64String(Png(width, height, gray)), ["width"] = width, ["height"] = height, ["name"] = name };
        var r = await PushAsync(new PrintDocsEdit(new JsonObject { [path] = image }, new JsonObject { [path] = PrintDocsEdit.At(_file, path)?.DeepClone() }), true);
        if (r.Kind != PrintDocsSaveKind.NoSession) Put("images.top", id);
    }

    /// <summary>An 8-bit greyscale PNG.</summary>
    private static byte[] Png(int w, int h, byte[] gray)
    {
        var raw = new MemoryStream();
        using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
            for (var y = 0; y < h; y++)
            {
                z.WriteByte(0);
                z.Write(gray, y * w, w);
            }
        var png = new MemoryStream();
        png.Write([0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A]);
        void Chunk(string type, byte[] data)
        {
            var body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            png.Write(BigEndian((uint)data.Length));
            png.Write(body);
            var crc = 0xFFFFFFFFu;
            foreach (var b in body)
            {
                crc ^= b;
                for (var k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }
            png.Write(BigEndian(~crc));
        }
        Chunk("IHDR", [.. BigEndian((uint)w), .. BigEndian((uint)h), 8, 0, 0, 0, 0]);
        Chunk("IDAT", raw.ToArray());
        Chunk("IEND", []);
        return png.ToArray();
    }

    private static byte[] BigEndian(uint v) => [(byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v];
}
