using System.Text.Json.Nodes;
using DravaTra.Design.Texts;
using DravaTra.Taking;
using Garvora.Orders.Data;
using Garvora.Orders.Live;
using Garvora.Orders.Taking;
using Garvora.UI.Controls;

namespace Garvora.Core.Models;

/// <summary>
/// The guest's birthday gift on the taking screen. The cloud keeps one redemption per guest and period (year):
/// <c>loyalty/birthday/status</c> says whether the guest has a gift now, what it is and whether it was used;
/// <c>loyalty/birthday/claim</c> files the redemption before the discount goes on the ticket, and
/// <c>loyalty/birthday/release</c> gives it back. Statuses are kept per location and phone until refreshed;
/// <paramref name="changed"/> is raised whenever what the chip shows may have changed.
/// </summary>
public sealed class PosBirthdayGiftModel(
    Func<string, JsonNode?, CancellationToken, Task<JsonNode?>> post, Action changed, Func<DateTime>? today = null)
{
    private sealed record Status(bool Eligible, int Delta, int Period, BirthdayReward? Reward, string? UsedAt, string? UsedBy);

    private readonly Dictionary<(string Loc, string Phone), Status?> _status = [];
    private readonly HashSet<(string Loc, string Phone)> _loading = [];
    private DateTime Today => (today?.Invoke() ?? DateTime.Now).Date;

    /// <summary>The gift on the ticket now; null when none.</summary>
    public BirthdayGiftApplied? Applied { get; private set; }

    /// <summary>A claim or a release is running.</summary>
    public bool Busy { get; private set; }

    /// <summary>
    /// The chip for the guest with <paramref name="phone"/> at <paramref name="locationId"/>. A status not read yet is
    /// asked for when <paramref name="load"/> (the chip stays hidden until it answers); a failed read shows Retry.
    /// </summary>
    public BirthdayChipView View(string? locationId, string? phone, bool load)
    {
        if (string.IsNullOrEmpty(locationId) || string.IsNullOrEmpty(phone)) return BirthdayChipView.Unavailable;
        if (Applied is { } a && a.Phone == phone)
            return new BirthdayChipView(BirthdayChipKind.Applied, a.Reward, Applied: a, Period: a.Period);
        var key = (locationId, phone);
        if (!_status.TryGetValue(key, out var s))
        {
            if (load && _loading.Add(key)) _ = LoadAsync(key);
            return BirthdayChipView.Unavailable;
        }
        return s switch
        {
            null => new BirthdayChipView(BirthdayChipKind.Retry),
            { UsedAt: not null } => new BirthdayChipView(BirthdayChipKind.Used, s.Reward, s.Delta, At: s.UsedAt, ByName: s.UsedBy, Period: s.Period),
            { Eligible: true, Reward: not null } => new BirthdayChipView(BirthdayChipKind.Available, s.Reward, s.Delta, Period: s.Period),
            _ => BirthdayChipView.Unavailable,
        };
    }

    /// <summary>Forgets the statuses read, so the chip asks again.</summary>
    public void Refresh()
    {
        _status.Clear();
        changed();
    }

    /// <summary>Forgets the gift on the ticket (the ticket changed or emptied) and the statuses, which may have changed with it.</summary>
    public void Reset()
    {
        Applied = null;
        _status.Clear();
    }

    /// <summary>
    /// Checks the applied gift against the ticket: the bill discount must still be the gift's rule, or the gift line must
    /// still carry the gift. A gift gone from the ticket is released, so it can be given again.
    /// </summary>
    public void Sync(string locationId, PosCheckDiscountRule? manualDiscount, IEnumerable<TicketLine> lines)
    {
        if (Applied is not { } a || Busy) return;
        var still = a.Rule is { } rule
            ? manualDiscount is { } m && m.Type == rule.Type && Math.Abs(m.Value - rule.Value) < 0.005 && m.Reason == rule.Reason
            : lines.Any(l => l.LineId == a.LineId && PosBirthdayGift.IsGift(l.LineDiscount));
        if (still) return;
        Applied = null;
        _ = ReleaseAsync(locationId, a.Phone, a.Period, a.RedeemRef, false, null);
    }

    /// <summary>
    /// Gives the gift: files the redemption with the cloud, then <paramref name="apply"/> puts the discount on the ticket
    /// (redemption reference, period, reward → the gift given, or null when the ticket refused it; the redemption is
    /// then released). Already given this period → AlreadyGiven; Applied when on the ticket; Failed otherwise.
    /// </summary>
    public async Task<BirthdayGiftOutcome> ClaimAsync(string locationId, string phone, BirthdayReward reward, string? orderId,
        string? operatorName, Func<string, int, BirthdayReward, Task<BirthdayGiftApplied?>> apply, CancellationToken ct = default)
    {
        if (Busy) return BirthdayGiftOutcome.Failed;
        var period = _status.GetValueOrDefault((locationId, phone))?.Period ?? Today.Year;
        var redeemRef = PosBirthdayGift.NewRedeemRef(null);
        Busy = true;
        changed();
        try
        {
            JsonNode? reply;
            try
            {
                reply = await post("loyalty/birthday/claim", new JsonObject
                {
                    ["locationId"] = locationId,
                    ["phone"] = phone,
                    ["period"] = period,
                    ["redeemRef"] = redeemRef,
                    ["orderId"] = orderId,
                    ["operatorName"] = operatorName,
                    ["reward"] = RewardJson(reward),
                }, ct);
            }
            catch (StaffApiException e) when (e.Status == 409 || e.ErrorCode == "already_given")
            {
                _status.Remove((locationId, phone));
                return BirthdayGiftOutcome.AlreadyGiven;
            }
            if (Str(reply?["error"]) == "already_given")
            {
                _status.Remove((locationId, phone));
                return BirthdayGiftOutcome.AlreadyGiven;
            }
            var given = await apply(redeemRef, period, reward);
            if (given is null)
            {
                await SendReleaseAsync(locationId, phone, period, redeemRef, false, ct);
                return BirthdayGiftOutcome.Failed;
            }
            Applied = given;
            return BirthdayGiftOutcome.Applied;
        }
        catch (Exception e) when (e is HttpRequestException or StaffApiException or TaskCanceledException or System.Text.Json.JsonException)
        {
            return BirthdayGiftOutcome.Failed;
        }
        finally
        {
            Busy = false;
            changed();
        }
    }

    /// <summary>
    /// Gives the redemption back to the cloud (<paramref name="force"/>: whoever filed it), then <paramref name="undo"/>
    /// takes the discount off the ticket. Applied when the gift on the ticket was taken off, Ok when only the redemption
    /// was released, Failed when the cloud refused or could not be reached.
    /// </summary>
    public async Task<BirthdayGiftOutcome> ReleaseAsync(string locationId, string phone, int period, string redeemRef, bool force,
        Func<Task>? undo, CancellationToken ct = default)
    {
        if (Busy) return BirthdayGiftOutcome.Failed;
        Busy = true;
        changed();
        try
        {
            await SendReleaseAsync(locationId, phone, period, redeemRef, force, ct);
            _status.Remove((locationId, phone));
            if (undo is not null) await undo();
            if (Applied?.RedeemRef != redeemRef) return BirthdayGiftOutcome.Ok;
            Applied = null;
            return BirthdayGiftOutcome.Applied;
        }
        catch (Exception e) when (e is HttpRequestException or StaffApiException or TaskCanceledException)
        {
            return BirthdayGiftOutcome.Failed;
        }
        finally
        {
            Busy = false;
            changed();
        }
    }

    private Task<JsonNode?> SendReleaseAsync(string locationId, string phone, int period, string redeemRef, bool force, CancellationToken ct) =>
        post("loyalty/birthday/release", new JsonObject
        {
            ["locationId"] = locationId,
            ["phone"] = phone,
            ["period"] = period,
            ["redeemRef"] = redeemRef,
            ["force"] = force,
        }, ct);

    private async Task LoadAsync((string Loc, string Phone) key)
    {
        Status? status;
        try
        {
            var reply = await post("loyalty/birthday/status", new JsonObject { ["locationId"] = key.Loc, ["phone"] = key.Phone }, default);
            var used = reply?["used"] as JsonObject;
            status = new Status(
                reply?["eligible"] is JsonValue e && e.TryGetValue(out bool eligible) && eligible,
                Int(reply?["delta"]) ?? 0,
                Int(reply?["period"]) ?? Today.Year,
                reply?["reward"] is JsonObject r ? new BirthdayReward(Str(r["kind"]) ?? "", Str(r["itemId"]), Num(r["percent"])) : null,
                used is null ? null : Str(used["at"]) ?? "",
                used is null ? null : Str(used["byName"]));
        }
        catch (Exception e) when (e is HttpRequestException or StaffApiException or TaskCanceledException or System.Text.Json.JsonException)
        {
            status = null;
        }
        _loading.Remove(key);
        _status[key] = status;
        changed();
    }

    private static JsonObject RewardJson(BirthdayReward r) => new() { ["kind"] = r.Kind, ["itemId"] = r.ItemId, ["percent"] = r.Percent };

    private static string? Str(JsonNode? n) => n is JsonValue v && v.TryGetValue(out string? s) ? s : null;

    private static int? Int(JsonNode? n) => n is JsonValue v && v.TryGetValue(out int i) ? i : null;

    private static double? Num(JsonNode? n) => n is JsonValue v && v.TryGetValue(out double d) ? d : null;
}
