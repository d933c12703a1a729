using System.Text.Json.Nodes;

namespace Garvora.Orders.Bill;

/// <summary>The bridge's answer to a LAN print job (POST /print).</summary>
public abstract record LanPrintOutcome
{
    private LanPrintOutcome() { }

    public sealed record Printed : LanPrintOutcome;
    /// <summary>The job id was printed before; the bridge did not print it again.</summary>
    public sealed record Deduped : LanPrintOutcome;
    /// <summary>The printer is offline; the bridge keeps the job and prints it later.</summary>
    public sealed record Queued : LanPrintOutcome;
    /// <summary>The bridge has no printer for the job's target.</summary>
    public sealed record NoPrinter : LanPrintOutcome;
    /// <summary>The bridge cannot print to this kind of target (too old or wrong role).</summary>
    public sealed record RouteUnsupported(string? Detail) : LanPrintOutcome;
    /// <summary>The bridge answered with an error.</summary>
    public sealed record Failed(string? Error) : LanPrintOutcome;
    /// <summary>The bridge was not reached at all.</summary>
    public sealed record Unreachable(string? Reason) : LanPrintOutcome;

    /// <summary>
    /// Reads the bridge's HTTP answer: 2xx with <c>status</c> printed/deduped/queued (printed when absent);
    /// 404/409 <c>no_printer</c>; 400/422 <c>route_unsupported</c>; anything else failed with its error text.
    /// </summary>
    public static LanPrintOutcome FromHttp(int status, string? body)
    {
        JsonObject? json = null;
        try { json = string.IsNullOrWhiteSpace(body) ? null : JsonNode.Parse(body) as JsonObject; }
        catch (System.Text.Json.JsonException) { }
        string? Str(string key) => json?[key] is JsonValue v && v.TryGetValue(out string? s) ? s : null;
        var state = Str("status") ?? Str("state");
        var error = Str("error") ?? Str("code");
        if (status is >= 200 and < 300)
            return state switch
            {
                "deduped" or "duplicate" => new Deduped(),
                "queued" or "pending" => new Queued(),
                "failed" or "error" => new Failed(error ?? Str("message") ?? state),
                _ => new Printed(),
            };
        if (error is "no_printer" or "printer_not_found") return new NoPrinter();
        if (error is "route_unsupported" or "unsupported_route")
            return new RouteUnsupported(Str("detail") ?? Str("message") ?? error);
        return new Failed(error ?? Str("message") ?? ("http " + status));
    }
}
