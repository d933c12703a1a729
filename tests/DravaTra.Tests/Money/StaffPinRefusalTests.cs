/*
 * Runs the credentials flow the way the session wires it: saves go through a real order controller
 * and an HTTP staff client to a local cloud API server. A PIN listed in that server's TakenPins is
 * refused. One open flow is used twice, so the test shows that a refusal sets the error without a
 * note, and that the next good save clears that error and sets the note.
 */
using DravaTra.Controller;
using DravaTra.Money;
using DravaTra.Stubs.CloudApi;
using Garvora.Core.Models;
using Garvora.Core.Staff;
using Garvora.Orders.Data;

namespace DravaTra.Tests.Money;

public sealed class StaffPinRefusalTests
{
    [Fact]
    public async Task A_pin_the_server_refuses_shows_the_refusal_and_a_saved_one_the_note()
    {
        await using var cloud = await CloudApiServer.StartAsync();
        // Marks 1111 as taken, so only the first save below is refused.
        cloud.TakenPins.Add("1111");
        var money = MoneyApi.Of(new StaffApi(new HttpClient(), _ => Task.FromResult(cloud.ApiBase), _ => Task.FromResult("token")));
        var ctl = new PosOrderController(new PosControllerServices { Post = money, StationId = "st1" }, new PosControllerOptions { Locale = "en" });
        // Joined as the session joins it: the sheet saves through the controller.
        var flow = new StaffCredentialsFlow(
            _ => Task.FromResult<PinOperator?>(new PinOperator { Sub = "m1", Role = "Manager", Ticket = "t1" }),
            _ => Task.FromResult<PinOperator?>(null),
            (t, p, tk) => ctl.SetStaffPinAsync(t, p, tk, default),
            (t, b, tk) => ctl.SetStaffBadgeAsync(t, b, tk, default),
            () => Task.FromResult<IReadOnlyList<EmployeeEntry>>([new EmployeeEntry { Employee = "e1", Sub = "s1", Name = "Ana" }]));
        flow.Open();
        foreach (var c in "1234") flow.AuthKey(c);
        await flow.AuthenticateAsync();
        flow.Pick("s1");

        flow.SetPinInput("1111");
        await flow.SavePinAsync();
        Assert.Equal(StaffCredentialsMsg.ErrPinTaken, flow.Ui.Value.Error);
        Assert.Null(flow.Ui.Value.Note);

        // Same flow and the same picked employee, so this save also proves the earlier error is
        // cleared rather than left standing.
        flow.SetPinInput("5678");
        await flow.SavePinAsync();
        Assert.Null(flow.Ui.Value.Error);
        Assert.Equal(StaffCredentialsMsg.PinSaved, flow.Ui.Value.Note);
    }
}
