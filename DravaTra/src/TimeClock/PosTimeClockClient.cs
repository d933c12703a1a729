/*
 * Wraps the staff time-clock endpoint. ShiftsAsync reads one day's shifts through the injected get
 * delegate, and PunchAsync posts one punch through MoneyPost. PunchAsync turns error replies,
 * StaffApiException and HttpRequestException into a ClockPunch carrying a ClockError instead of
 * letting them escape. ErrorOf maps server codes to ClockError cases, and Wire maps actions to
 * their wire strings. Both calls share one path.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using DravaTra.Money;
using Garvora.Core.Json;
using Garvora.Core.Support;
using Garvora.Orders.Data;

namespace DravaTra.TimeClock;

/// <summary>How a punch ended: the shift as the server now has it and the review status, or the error.</summary>
public sealed record ClockPunch(ClockShift? Shift, string? Review, ClockError? Error);

/// <summary>
/// The staff time clock API: <c>GET {ApiBase}/staff/time-clock?date=yyyy-MM-dd</c> lists the day's
/// shifts (open ones from earlier days included), <c>POST {ApiBase}/staff/time-clock</c> punches.
/// </summary>
public sealed class PosTimeClockClient(MoneyPost post, Func<string, CancellationToken, Task<JsonNode?>> get, string? path = null, ICoreLog? log = null)
{
    /// <summary>
    /// Serves as the GET base (with a query appended) and as the POST target.
    /// </summary>
    private readonly string _path = path ?? "/staff/time-clock";

    public async Task<IReadOnlyList<ClockShift>> ShiftsAsync(DateOnly day, CancellationToken ct = default)
    {
        // Invariant culture keeps the date digits and separators fixed whatever the till's culture
        // is.
        var reply = await get(_path + "?date=" + day.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture), ct).ConfigureAwait(false);
        // The reply may be a bare array or an object with a "shifts" array. Any other shape, or a
        // null reply, gives an empty list.
        return (reply as JsonArray ?? reply?["shifts"] as JsonArray)?.Deserialize<List<ClockShift>>(GarvoraJson.Options) ?? [];
    }

    /// <summary>Punches <paramref name="action"/> for <paramref name="sub"/>; <paramref name="confirm"/> leaves despite open checks.</summary>
    public async Task<ClockPunch> PunchAsync(string sub, ClockAction action, string? pin, bool confirm, CancellationToken ct = default)
    {
        var body = new JsonObject { ["sub"] = sub, ["action"] = Wire(action) };
        // A null or empty PIN is left out of the body, not sent blank.
        if (!string.IsNullOrEmpty(pin)) body["pin"] = pin;
        if (confirm) body["confirm"] = true;
        try
        {
            // A 401 or 403 becomes Forbidden unless its code is a PIN error, so a wrong PIN
            // answered with 401 still reads as WrongPin.
            var reply = await post.PostAsync(_path, body, ct).ConfigureAwait(false);
            // An "error" string in a normal reply is a refusal too. The reply is passed on so
            // open_checks can read its count and flag.
            if ((string?)reply?["error"] is { } code) return new ClockPunch(null, null, ErrorOf(code, reply));
            log?.Info("time-clock", $"{Wire(action)} {sub}");
            return new ClockPunch(reply?["shift"]?.Deserialize<ClockShift>(GarvoraJson.Options), (string?)reply?["review"], null);
        }
        catch (StaffApiException e) when (e.Status is 401 or 403 && e.ErrorCode is not ("wrong_pin" or "invalid_pin"))
        { return new ClockPunch(null, null, new ClockError.Forbidden()); }
        catch (StaffApiException e) { return new ClockPunch(null, null, ErrorOf(e.ErrorCode, null)); }
        catch (HttpRequestException) { return new ClockPunch(null, null, new ClockError.Offline()); }
    }

    /// <summary>
    /// For open_checks, a missing count gives 0 and a missing canConfirm gives true. Any other or
    /// null code becomes Failed carrying that code.
    /// </summary>
    private static ClockError ErrorOf(string? code, JsonNode? reply) => code switch
    {
        "open_checks" => new ClockError.OpenChecks((int?)reply?["openChecks"] ?? 0, (bool?)reply?["canConfirm"] ?? true),
        "wrong_pin" or "invalid_pin" => new ClockError.WrongPin(),
        "forbidden" => new ClockError.Forbidden(),
        _ => new ClockError.Failed(code),
    };

    /// <summary>
    /// Every value past the first three arms, undefined enum values included, goes out as
    /// "break-end".
    /// </summary>
    public static string Wire(ClockAction a) => a switch
    {
        ClockAction.In => "in",
        ClockAction.Out => "out",
        ClockAction.BreakStart => "break-start",
        _ => "break-end",
    };
}
