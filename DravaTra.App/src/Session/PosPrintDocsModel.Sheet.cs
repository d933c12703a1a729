using System.Globalization;
using System.Text.Json.Nodes;
using DravaTra.Service.LabelPrint;
using Garvora.Print.Label;
using Garvora.UI.Automation;

namespace DravaTra.App.Session;

public sealed partial class PosPrintDocsModel
{
    private static readonly string[] LabelKinds = ["label.price", "label.shelf", "label.warehouse"];
    private static readonly string[] LabelFieldNames = ["name", "price", "barcode", "barcodeText", "qr", "unit", "category", "storage", "expiry", "packedDate", "supplier"];
    private static readonly string[] LabelFieldsOn = ["name", "price", "barcode", "barcodeText", "unit"];

    /// <summary>The choices of an A4-sheet setting.</summary>
    public static IReadOnlyList<string> SheetEnum(string key) => key switch
    {
        "size" => ["A4", "A5", "Letter"],
        "orientation" => ["portrait", "landscape"],
        _ => [],
    };

    /// <summary>Whether the open document may print on an office sheet instead of the tape: guest and money papers with their own printer.</summary>
    public bool SheetChoiceShown => Doc is { Routing: "document" } d && d.Has("printer") && d.Group != "kitchen";

    /// <summary>Tape or sheet: the setting, else a sheet for wholesale businesses and the tape for the rest.</summary>
    public string PaperChoice => Str(Eff["paper"])
        ?? (Loc is { } loc && string.Equals(_p.Vertical(loc), "wholesale", StringComparison.OrdinalIgnoreCase) ? "sheet" : "tape");

    public bool SheetShown => SheetChoiceShown && PaperChoice == "sheet";

    public string SheetText(string key) => W("sheet." + key);

    /// <summary>A sheet setting in force (<c>size</c>, <c>orientation</c>, <c>margins</c>, <c>logo</c>, <c>requisites</c>, <c>printer</c>).</summary>
    public JsonNode? SheetValue(string key) => Eff["sheet"]?[key];

    /// <summary>A sheet setting of the edited level itself; null when it leaves it to the wider levels.</summary>
    public JsonNode? SheetDraftValue(string key) => Ui.SheetDraft["sheet"]?[key];

    public void SetPaperChoice(string paper) => Put("paper", paper);

    public void SetSheetField(string key, JsonNode? value) => Put("sheet." + key, value);

    public void SetSheetMargin(string side, int? mm) => Put("sheet.margins." + side, mm is { } n ? Math.Clamp(n, 0, 50) : null);

    public void SetSheetPrinter(string mode) => Put("sheet.printer", new JsonObject { ["mode"] = mode });

    /// <summary>The sheet as it prints: page size turned by the orientation, margins (10 mm unset), logo and requisites.</summary>
    public SheetPage? SheetPagePreview()
    {
        if (!SheetShown || Ui.Kind is not { } kind) return null;
        var size = Str(SheetValue("size")) ?? "A4";
        var (w, h) = size switch { "A5" => (148, 210), "Letter" => (216, 279), _ => (210, 297) };
        if (Str(SheetValue("orientation")) == "landscape") (w, h) = (h, w);
        int M(string side) => Int(SheetValue("margins")?[side]) ?? 10;
        return new SheetPage(size, w, h, M("top"), M("right"), M("bottom"), M("left"),
            Bool(SheetValue("logo")) ?? true, Bool(SheetValue("requisites")) ?? true, Str(Eff["sheetKind"]) ?? kind);
    }

    private static bool IsLabel(string kind) => LabelKinds.Contains(kind);

    public bool LabelSelected => Ui.Kind is { } k && IsLabel(k);

    /// <summary>The label documents that match the search.</summary>
    public IReadOnlyList<LabelDoc> LabelDocs() =>
        [.. LabelKinds.Where(k => Matches(k, LabelTitle(k), LabelHint(k))).Select(k => new LabelDoc(k, LabelTitle(k)))];

    public string LabelGroupTitle() => W("group.label");

    public string LabelTitle(string kind) => W("lk." + kind);

    public string LabelHint(string kind) => W("lh." + kind);

    /// <summary>A label caption; the key itself when there is none.</summary>
    public string LabelWord(string key) => Wd.ContainsKey("lw." + key) ? W("lw." + key) : key;

    public string LabelOptionWord(string key, string value) => Wd.ContainsKey($"lo.{key}.{value}") ? W($"lo.{key}.{value}") : value;

    public IReadOnlyList<string> LabelEnum(string key) => key switch
    {
        "orientation" => ["portrait", "landscape"],
        "textSize" => ["s", "m", "l"],
        "count" => ["one", "qty"],
        "output" => ["sheet", "thermal"],
        _ => [],
    };

    private LabelTemplate Template => Ui.Kind switch
    {
        "label.warehouse" => LabelTemplate.Warehouse,
        "label.shelf" => LabelTemplate.Shelf,
        _ => LabelTemplate.Price,
    };

    /// <summary>A label setting in force, else its default (a warehouse label prints on the thermal roll).</summary>
    public string LabelEffective(string key) => Str(Eff["label"]?[key]) ?? key switch
    {
        "orientation" => "portrait",
        "textSize" => "m",
        "count" => "one",
        "output" => Template == LabelTemplate.Warehouse ? "thermal" : "sheet",
        _ => "",
    };

    public void SetLabelEnum(string key, string value)
    {
        Put("label." + key, value);
        if (key == "output" && !LabelSizes().Any(s => (s.Width, s.Height) == LabelEffectiveSize())) SetLabelSize(LabelSizes()[0].Name);
    }

    /// <summary>The ready sizes of the chosen output: sticker sheets or thermal rolls.</summary>
    public IReadOnlyList<(string Name, double Width, double Height)> LabelSizes() =>
        [.. (LabelEffective("output") == "thermal" ? PosLabelPresets.Roll : PosLabelPresets.PriceTag)
            .Select(p => (string.Create(CultureInfo.InvariantCulture, $"{p.WidthMm:0.#}x{p.HeightMm:0.#}"), p.WidthMm, p.HeightMm))];

    public (double, double) LabelEffectiveSize()
    {
        var (w, h) = Template == LabelTemplate.Warehouse ? (58d, 40d) : (70d, 37d);
        return (Num(Eff["label"]?["width"]) ?? w, Num(Eff["label"]?["height"]) ?? h);
    }

    public void SetLabelSize(string name)
    {
        if (LabelSizes().FirstOrDefault(s => s.Name == name) is not { Name: not null } size) return;
        Put("label.width", size.Width);
        Put("label.height", size.Height);
    }

    /// <summary>A setting the label shares with every document (<c>copies</c>).</summary>
    public JsonNode? LabelCommon(string key) => Eff[key];

    public void SetLabelCopies(int? copies) => Put("copies", copies is { } n ? Math.Clamp(n, 1, 99) : null);

    /// <summary>The fields a label may print; a warehouse label has no price.</summary>
    public IReadOnlyList<string> LabelContent() =>
        [.. LabelFieldNames.Where(f => f != "price" || Template != LabelTemplate.Warehouse)];

    public bool LabelFieldOn(string field) => Bool(Eff["label"]?["fields"]?[field]) ?? LabelFieldsOn.Contains(field);

    public void SetLabelField(string field, bool on) => Put("label.fields." + field, on);

    /// <summary>The label settings as the label printing reads them.</summary>
    private PosLabelSettings LabelSettings()
    {
        bool On(string f) => LabelFieldOn(f) && LabelContent().Contains(f);
        var (w, h) = LabelEffectiveSize();
        return new PosLabelSettings
        {
            Template = Template,
            Output = LabelEffective("output") == "thermal" ? LabelOutput.Thermal : LabelOutput.Sheet,
            Fields = new LabelFields(On("name"), On("price"), On("barcode"), On("barcodeText"), On("qr"), On("unit"),
                On("category"), On("storage"), On("expiry"), On("packedDate"), On("supplier")),
            WidthMm = w, HeightMm = h,
            FontScale = LabelEffective("textSize") switch { "s" => 0.85, "l" => 1.2, _ => 1.0 },
            Copies = Int(Eff["copies"]) ?? 1,
        };
    }

    /// <summary>A sample product with only the fields the settings print.</summary>
    private LabelData SampleLabel(PosLabelSettings s)
    {
        var f = s.Fields;
        return new LabelData
        {
            Name = f.Name ? W("sample.item1") : null,
            Price = f.Price ? Garvora.Orders.Bill.BillMoney.Format(3.5, Currency) : null,
            Barcode = f.Barcode ? "4006381333931" : null,
            Qr = f.Qr ? "https://example.com/p/42" : null,
            Unit = f.Unit ? W("sample.unit") : null,
            Category = f.Category ? W("sample.category") : null,
            Storage = f.Storage ? "+2…+6 °C" : null,
            Expiry = f.Expiry ? _p.Now().AddDays(5).ToString("dd.MM.yyyy", CultureInfo.InvariantCulture) : null,
            PackedDate = f.PackedDate ? _p.Now().ToString("dd.MM.yyyy", CultureInfo.InvariantCulture) : null,
            Supplier = f.Supplier ? W("sample.supplier") : null,
        };
    }

    /// <summary>The label as it prints: size turned by the orientation, its text lines and its code.</summary>
    public LabelPage? LabelPagePreview()
    {
        if (!LabelSelected) return null;
        var s = LabelSettings();
        var blocks = PosLabelSheet.Blocks(SampleLabel(s), s);
        var (w, h) = LabelEffective("orientation") == "landscape" ? (s.HeightMm, s.WidthMm) : (s.WidthMm, s.HeightMm);
        return new LabelPage(w, h,
            [.. blocks.Where(b => b.Kind is not (LabelBlockKind.Barcode or LabelBlockKind.Qr)).Select(b => b.Text)],
            blocks.FirstOrDefault(b => b.Kind is LabelBlockKind.Barcode or LabelBlockKind.Qr)?.Text,
            LabelOptionWord("output", LabelEffective("output")));
    }
}
