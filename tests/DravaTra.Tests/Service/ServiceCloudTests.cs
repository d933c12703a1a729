using System.Text.Json.Nodes;
using DravaTra.Service.AdScreen;
using DravaTra.Service.KitchenPause;
using DravaTra.Service.LastCaller;
using DravaTra.Stubs.CloudApi;
using Garvora.Core.Staff;

namespace DravaTra.Tests.Service;

public sealed class ServiceCloudTests : IAsyncLifetime
{
    /// <summary>
    /// Assigned in InitializeAsync, which xUnit runs before each test.
    /// </summary>
    private ServiceApiServer _cloud = null!;
    private StaffApi _api = null!;

    public async Task InitializeAsync()
    {
        _cloud = await ServiceApiServer.StartAsync();
        _api = new StaffApi(new HttpClient(), _ => Task.FromResult(_cloud.ApiBase), _ => Task.FromResult("id-token"));
    }

    public async Task DisposeAsync() => await _cloud.DisposeAsync();

    [Fact]
    public async Task Kitchen_pause_is_set_read_back_and_refused_without_rights()
    {
        var client = KitchenPauseClient.Of(_api);
        var now = new DateTimeOffset(2025, 3, 1, 12, 0, 0, TimeSpan.FromHours(3));
        // The P30 preset sets the pause end to now + 30 minutes, and the padded reason is stored
        // trimmed as "rush". ExtraPrepMinutes reads back 0 even though 15 was passed.
        var set = await client.SetAsync(KitchenPauseLogic.Body("loc1", KitchenPauseLogic.Preset.P30, now, 15, "  rush  "), now, default);
        var state = Assert.IsType<PauseOutcome.Done>(set).State;
        Assert.Equal((true, 0, now.AddMinutes(30), "rush"), (state.Paused, state.ExtraPrepMinutes, state.UntilAt, state.Reason));
        // Last returns the state cached from the set, without another request.
        Assert.Equal(KitchenPauseLogic.Look.Paused, KitchenPauseLogic.LookOf(client.Last("loc1")?.State, now));
        Assert.IsType<PauseOutcome.Done>(await client.ReadAsync("loc1", now, default));
        // ReadAsync issues a GET with the location as a query parameter.
        Assert.Contains(_cloud.Calls, c => c.Call == "GET /kitchen-pause?locationId=loc1");
        _cloud.Forbidden = true;
        // With Forbidden set, even a resume is rejected with the server's 403 and its "forbidden"
        // text.
        var refused = await client.SetAsync(KitchenPauseLogic.Body("loc1", KitchenPauseLogic.Preset.Resume, now, 15, null), now, default);
        Assert.Equal(new PauseOutcome.Rejected(403, "forbidden"), refused);
    }

    [Fact]
    public async Task Ad_screen_ops_return_the_new_state_and_a_refusal_keeps_the_old()
    {
        // Server state: m1 paused until a set instant, m2 disabled, exclusion i1 open-ended and
        // exclusion i2 ending before the checked time.
        _cloud.AdState = JsonNode.Parse("""
            {"monitors":[{"id":"m1","name":"Hall","slides":4,"pause":{"until":"2025-03-01T10:00:00Z"}},{"id":"m2","name":"Bar","enabled":false}],
             "exclusions":[{"itemId":"i1"},{"itemId":"i2","until":"2025-03-01T08:00:00Z"}],"sources":[{"id":"i1","name":"Latte"}]}
            """)!.AsObject();
        var client = new AdScreenClient(_api);
        // The returned state is the server's reply, so m1 still reads Paused at the checked
        // instant, one hour before its pause ends.
        var (done, state) = await client.RunAsync("loc1", AdScreenState.Empty, [AdScreenLogic.ResumeOp("m1")], default);
        Assert.IsType<AdOpsOutcome.Done>(done);
        var at = DateTimeOffset.Parse("2025-03-01T09:00:00Z");
        Assert.Equal([AdMonitorStatus.Paused, AdMonitorStatus.Off], state.Monitors.Select(m => state.StatusOf(m, at)));
        // i2's end lies before the checked instant, so only i1 is live.
        Assert.Equal(["i1"], state.LiveExclusions(at).Select(e => e.ItemId));
        _cloud.Forbidden = true;
        var (refused, kept) = await client.RunAsync("loc1", state, [AdScreenLogic.SetEnabledOp("m2", true)], default);
        Assert.Equal(new AdOpsOutcome.Rejected(403, "forbidden"), refused);
        // A refusal hands back the very state object passed in.
        Assert.Same(state, kept);
    }

    [Fact]
    public async Task Caller_identity_comes_from_the_directory_and_an_unknown_number_has_none()
    {
        _cloud.Guests["+79001112233"] = new JsonObject { ["name"] = "Ann", ["totalOrders"] = 7 };
        // Both delegates throw IOException, so these assertions only hold if identity and outcome
        // go through the API alone.
        var client = LastCallerClient.Of(_api, null!, null!, (_, _, _) => throw new IOException(), (_, _, _) => throw new IOException());
        Assert.Equal(new CallerIdentity("Ann", 7), await client.IdentityAsync("own1", "+79001112233", default));
        // A number missing from the directory yields null instead of an identity.
        Assert.Null(await client.IdentityAsync("own1", "+70000000000", default));
        await client.OutcomeAsync("own1", "loc1", "c9", "o5", default);
        // The outcome is posted with the order id in its JSON body.
        Assert.Contains(_cloud.Calls, c => c.Call == "POST /calls/outcome" && JsonNode.Parse(c.Body)!["orderId"]!.ToString() == "o5");
    }
}
