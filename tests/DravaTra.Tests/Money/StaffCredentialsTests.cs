/*
 * Checks the staff credentials flow when it is built from plain delegates. A manager signs in with
 * a typed PIN, the test picks an employee, and the new PIN is saved together with the manager's
 * ticket. Each successful save adds a "sub:secret:ticket" entry to the shared _saved list, so a
 * test can see exactly which calls got through.
 */
using DravaTra.Money;
using Garvora.Core.Models;
using Garvora.Orders.Data;

namespace DravaTra.Tests.Money;

public sealed class StaffCredentialsTests
{
    private readonly List<string> _saved = [];

    /// <summary>
    /// Only the PIN "1234" signs in, as a manager with ticket t1. When refuse is given, the PIN
    /// save fails with that exception instead of recording, while badge saves always record.
    /// </summary>
    private StaffCredentialsFlow Flow(Exception? refuse = null) => new(
        pin => Task.FromResult(pin == "1234" ? new PinOperator { Sub = "m1", Role = "Manager", Ticket = "t1" } : null),
        _ => Task.FromResult<PinOperator?>(null),
        (sub, pin, ticket) => refuse is null ? Record($"{sub}:{pin}:{ticket}", StaffCredentialsMsg.PinSaved) : Task.FromException<StaffCredentialsMsg>(refuse),
        (sub, badge, ticket) => Record($"{sub}:{badge}:{ticket}", StaffCredentialsMsg.BadgeSaved),
        () => Task.FromResult<IReadOnlyList<EmployeeEntry>>([new EmployeeEntry { Employee = "e1", Sub = "s1", Name = "Ana" }]));

    private Task<StaffCredentialsMsg> Record(string call, StaffCredentialsMsg done) { _saved.Add(call); return Task.FromResult(done); }

    /// <summary>
    /// Keys are fed one character at a time after Open, so AuthenticateAsync sees the whole typed
    /// code.
    /// </summary>
    private static async Task SignInAsync(StaffCredentialsFlow flow, string code)
    {
        flow.Open();
        foreach (var c in code) flow.AuthKey(c);
        await flow.AuthenticateAsync();
    }

    [Fact]
    public async Task ManagerSignsInThenSavesPinWithTicket()
    {
        var flow = Flow();
        await SignInAsync(flow, "1234");
        Assert.Equal("m1", flow.Ui.Value.Actor?.Sub);
        Assert.Single(flow.Ui.Value.Employees);
        flow.Pick("s1");
        flow.SetPinInput("5678");
        await flow.SavePinAsync();
        // The saved call joins the picked employee's sub, the new PIN and the manager's ticket:
        // s1, 5678 and t1.
        Assert.Equal(["s1:5678:t1"], _saved);
        Assert.Equal(StaffCredentialsMsg.PinSaved, flow.Ui.Value.Note);
        Assert.Equal("", flow.Ui.Value.PinInput);
    }

    [Fact]
    public async Task WrongPinGivesErrorAndNoActor()
    {
        var flow = Flow();
        await SignInAsync(flow, "9999");
        Assert.Null(flow.Ui.Value.Actor);
        Assert.Equal(StaffCredentialsMsg.AuthInvalid, flow.Ui.Value.Error);
        // A failed sign-in is expected to clear the typed code and leave the flow no longer busy.
        Assert.Equal("", flow.Ui.Value.AuthValue);
        Assert.False(flow.Ui.Value.Busy);
    }

    [Fact]
    public async Task RefusedSaveIsDecoded()
    {
        var flow = Flow(new StaffApiException(409, "pin_taken", "taken"));
        await SignInAsync(flow, "1234");
        flow.Pick("s1");
        flow.SetPinInput("5678");
        await flow.SavePinAsync();
        Assert.Equal(StaffCredentialsMsg.ErrPinTaken, flow.Ui.Value.Error);
        // ErrorOf is static and can be called without a flow; a 404 with no error code during a
        // badge save maps to the badge-unavailable message.
        Assert.Equal(StaffCredentialsMsg.ErrBadgeUnavailable, StaffCredentialsFlow.ErrorOf(new StaffApiException(404, null, "Unknown command"), badge: true));
    }
}
