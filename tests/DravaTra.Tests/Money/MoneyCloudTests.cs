/*
 * Runs staff-facing money calls through StaffApi against a local stub server. xUnit calls
 * InitializeAsync before each test on a fresh class instance, so every test gets its own stub and
 * call log. Tests assert on returned values and on the stub's recorded Calls, and set reply fields
 * on the stub to force failures.
 */
using System.Text.Json.Nodes;
using DravaTra.Money;
using DravaTra.Stubs.CloudApi;
using Garvora.Core.Staff;
using Garvora.Core.Support;

namespace DravaTra.Tests.Money;

public sealed class MoneyCloudTests : IAsyncLifetime
{
    private MoneyApiServer _cloud = null!;
    private StaffApi _api = null!;

    public async Task InitializeAsync()
    {
        _cloud = await MoneyApiServer.StartAsync();
        // The API resolves its base address from the stub and sends a fixed id token.
        _api = new StaffApi(new HttpClient(), _ => Task.FromResult(_cloud.ApiBase), _ => Task.FromResult("id-token"));
    }

    /// <summary>
    /// Stops the stub after each test so the next one starts clean.
    /// </summary>
    public async Task DisposeAsync() => await _cloud.DisposeAsync();

    [Fact]
    public async Task Receipt_copy_is_sent_and_a_refusal_names_its_reason()
    {
        var client = new ReceiptSendClient(MoneyApi.Of(_api));
        var sent = await client.SendAsync("loc1", "r1", ReceiptSendChannel.Email, "ann@example.com", "en", "op1", false, default);
        // The masked recipient keeps only the first character of the address.
        Assert.Equal((1, "a***", "https://r.example/r1"), (sent.Sent, sent.ToMasked, sent.Link));
        Assert.Contains(_cloud.Calls, c => c.Call == "POST /receipts/send" && JsonNode.Parse(c.Body)!["channel"]!.ToString() == "email");
        // The stub answers the next send with status 429, which the client raises as
        // ReceiptSendFailure with LimitReached.
        _cloud.SendReply = (429, null);
        var failure = await Assert.ThrowsAsync<ReceiptSendFailure>(() =>
            client.SendAsync("loc1", "r1", ReceiptSendChannel.Sms, "+79001112233", "en", "op2", true, default));
        Assert.Equal(ReceiptSendError.LimitReached, failure.Reason);
    }

    [Fact]
    public async Task Tips_are_declared_for_the_started_shift_of_today()
    {
        var today = DateTimeOffset.Now.ToString("yyyy-MM-dd");
        // Two shifts are dated today but only w2 has a start time, so w2 is expected; its declared
        // cash of 500 minor units shows as 5.
        _cloud.Shifts = JsonNode.Parse($$"""[{"id":"w1","date":"{{today}}"},{"id":"w2","date":"{{today}}","startedAt":"x","declaredCashMinor":500}]""")!.AsArray();
        var shift = await ShiftTips.FindShiftAsync(_api, "loc1", "u1", DateTimeOffset.Now, default);
        Assert.Equal(("w2", "5"), (shift!.Id, ShiftTips.MajorText(shift.DeclaredCashMinor)));
        // 12,34 parses to 1234 minor units, which must appear in the body posted to that shift's
        // tips route.
        await ShiftTips.DeclareAsync(_api, shift, ShiftTips.ParseMinor("12,34")!.Value, default);
        Assert.Contains(_cloud.Calls, c => c.Call == "POST /staff/shifts/w2/tips" && c.Body.Contains("1234"));
        // Status 423 maps to PayrollLocked.
        Assert.Equal(TipDeclareFailure.PayrollLocked, ShiftTips.FailureOf(423, null));
    }

    [Fact]
    public async Task Shift_change_is_checked_then_sent_once()
    {
        var shift = new WorkShift { Id = "w1", Date = "2099-01-02", PlannedStart = "09:00", PlannedEnd = "17:00" };
        // 9:00 is normalised to 09:00, which equals the planned start, so the change is Same; a
        // start after the end is Invalid.
        Assert.Equal(ShiftChangeFailure.Same, ShiftChange.Check(shift, ShiftChange.NormalizeTime("9:00"), "17:00"));
        Assert.Equal(ShiftChangeFailure.Invalid, ShiftChange.Check(shift, "18:00", "17:00"));
        // Compact 930 is normalised to 09:30, which is a valid change.
        var start = ShiftChange.NormalizeTime("930");
        Assert.Null(ShiftChange.Check(shift, start, "17:00"));
        // The reason is passed with surrounding spaces and k1 as the request key.
        var body = ShiftChange.RequestBody(shift, start, "17:00", " late bus ", "k1", null);
        // The same body is submitted twice; the first call is expected to report false and the
        // second true, and the last call carries the normalised start.
        Assert.False(await ShiftChange.SubmitAsync(_api, body, default));
        Assert.True(await ShiftChange.SubmitAsync(_api, body, default));
        Assert.Equal("09:30", JsonNode.Parse(_cloud.Calls.Last().Body)!["start"]!.ToString());
    }
}
