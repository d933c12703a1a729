using System.Text.Json;
using System.Text.Json.Nodes;

namespace DravaTra.Service.Keypad;

/// <summary>
/// Keypad bindings: the actions a key may run, labels, the rules of adding one (one action per trigger) and the
/// binding file (<c>{"version":1,"bindings":[{"id","trigger":{"code","ctrl","alt","shift","win"}|{"macro"},"action","arg"}]}</c>)
/// that moves between registers.
/// </summary>
public static class PosKeypad
{
    /// <summary>A bindable action: its id, its argument, and whether this (desktop) register can run it.</summary>
    public sealed record ActionDef(string Id, KeypadArg Arg, bool OnPc = true);

    /// <summary>Every action a binding file may name, desktop ones first.</summary>
    public static IReadOnlyList<ActionDef> Actions { get; } =
    [
        new("dish.add", KeypadArg.Item), new("category.select", KeypadArg.Category),
        new("search.focus", KeypadArg.None), new("search.clear", KeypadArg.None),
        new("payment.open", KeypadArg.None), new("order.save", KeypadArg.None), new("order.cancel", KeypadArg.None),
        new("discount.apply", KeypadArg.Share), new("drawer.open", KeypadArg.None),
        new("operator.switch", KeypadArg.None), new("settings.hardware", KeypadArg.None),
        new("camera.scan", KeypadArg.None, false), new("scale.tare", KeypadArg.None, false),
    ];

    /// <summary>The action with this id; null for an unknown one.</summary>
    public static ActionDef? Action(string? id) => Actions.FirstOrDefault(a => a.Id == id);

    /// <summary>Whether the binding can run on this register: a known desktop action with the argument it needs.</summary>
    public static bool Runs(KeypadBinding b) =>
        Action(b.ActionId) is { OnPc: true } a && (a.Arg == KeypadArg.None || !string.IsNullOrWhiteSpace(b.ActionArg));

    /// <summary>The binding other than <paramref name="exceptId"/> that already uses the trigger; null when it is free.</summary>
    public static KeypadBinding? Taken(IReadOnlyList<KeypadBinding> list, KeypadTrigger trigger, string? exceptId) =>
        list.FirstOrDefault(b => b.Id != exceptId && b.Trigger == trigger);

    /// <summary>The list with the binding saved: it replaces the one with its id (or comes last) and takes its trigger over from any other.</summary>
    public static IReadOnlyList<KeypadBinding> Put(IReadOnlyList<KeypadBinding> list, KeypadBinding binding)
    {
        var next = list.Where(b => b.Id == binding.Id || b.Trigger != binding.Trigger).ToList();
        var at = next.FindIndex(b => b.Id == binding.Id);
        if (at < 0) next.Add(binding);
        else next[at] = binding;
        return next;
    }

    public static string NewId() => "kp_" + Guid.NewGuid().ToString("N")[..12];

    /// <summary>How the trigger reads: "Ctrl+Shift+F5", "A", "Num 7", or a macro's text in quotes.</summary>
    public static string Label(KeypadTrigger trigger)
    {
        if (trigger.Stroke is not { } s)
        {
            var m = (trigger.Macro ?? "").Trim();
            return "«" + (m.Length > 24 ? m[..23] + "…" : m) + "»";
        }
        var key = s.Code.StartsWith("Key", StringComparison.Ordinal) && s.Code.Length == 4 ? s.Code[3..]
            : s.Code.StartsWith("Digit", StringComparison.Ordinal) ? s.Code[5..]
            : s.Code.StartsWith("Numpad", StringComparison.Ordinal) ? "Num " + s.Code[6..]
            : s.Code;
        return (s.Ctrl ? "Ctrl+" : "") + (s.Alt ? "Alt+" : "") + (s.Shift ? "Shift+" : "") + (s.Win ? "Win+" : "") + key;
    }

    public static string ExportFileName(DateTimeOffset now) => $"keypad-bindings-{now.UtcDateTime:yyyyMMdd-HHmm}.json";

    /// <summary>The binding file text.</summary>
    public static string ToFile(IReadOnlyList<KeypadBinding> list, DateTimeOffset now) => new JsonObject
    {
        ["version"] = 1,
        ["exportedAt"] = now.ToString("O"),
        ["bindings"] = new JsonArray([.. list.Select(b => (JsonNode?)new JsonObject
        {
            ["id"] = b.Id,
            ["trigger"] = b.Trigger.Stroke is { } s
                ? new JsonObject { ["code"] = s.Code, ["ctrl"] = s.Ctrl, ["alt"] = s.Alt, ["shift"] = s.Shift, ["win"] = s.Win }
                : new JsonObject { ["macro"] = b.Trigger.Macro },
            ["action"] = b.ActionId,
            ["arg"] = b.ActionArg,
        })]),
    }.ToJsonString(new JsonSerializerOptions { WriteIndented = true });

    /// <summary>
    /// The bindings of a file (or a bare array of them); entries without an id, an action or a trigger are skipped,
    /// and of two with one trigger the later wins. Text that is not JSON throws <see cref="JsonException"/>.
    /// </summary>
    public static IReadOnlyList<KeypadBinding> Parse(string text)
    {
        var root = JsonNode.Parse(text);
        var items = root as JsonArray ?? root?["bindings"] as JsonArray ?? [];
        IReadOnlyList<KeypadBinding> list = [];
        foreach (var o in items.OfType<JsonObject>())
        {
            if (Str(o["id"]) is not { } id || Str(o["action"]) is not { } action || TriggerOf(o["trigger"] as JsonObject) is not { } t)
                continue;
            list = Put(list, new KeypadBinding(id, t, action, Str(o["arg"])));
        }
        return list;
    }

    private static KeypadTrigger? TriggerOf(JsonObject? o)
    {
        if (o is null) return null;
        if (Str(o["macro"]) is { } macro) return KeypadTrigger.Text(macro);
        if (Str(o["code"]) is not { } code || PosKeypadCodes.IsModifier(code)) return null;
        bool F(string k) => o[k] is JsonValue v && v.TryGetValue(out bool b) && b;
        return KeypadTrigger.Key(new KeypadStroke(code, F("ctrl"), F("alt"), F("shift"), F("win")));
    }

    private static string? Str(JsonNode? n) => n is JsonValue v && v.TryGetValue(out string? s) && s.Length > 0 ? s : null;
}
