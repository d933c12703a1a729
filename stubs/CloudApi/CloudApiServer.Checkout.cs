// Stand-in for the money service's checkout paths, used by tests only: it takes payments of the orders it holds and
// room charges, lists the open cash shifts the test sets, and answers remote approvals (approved on the second poll).
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace DravaTra.Stubs.CloudApi;

public sealed partial class CloudApiServer
{
    private int _receiptNumber;
    private int _approvalPolls;

    /// <summary>Every payment body the register sent.</summary>
    public ConcurrentQueue<JsonObject> Payments { get; } = new();

    /// <summary>What <c>POST /cash-shift/list</c> answers.</summary>
    public JsonArray OpenShifts { get; set; } = [];

    private void MapCheckout()
    {
        _app.MapPost("/orders/pay", ctx => Answer(ctx, b =>
        {
            Payments.Enqueue(b);
            if (Orders.TryGetValue(b["orderId"]?.GetValue<string>() ?? "", out var o)) o["paymentStatus"] = "paid";
            return new JsonObject { ["receiptId"] = "r_" + Interlocked.Increment(ref _receiptNumber), ["fiscal"] = new JsonObject { ["ok"] = true, ["text"] = "FD 1" } };
        }));
        _app.MapPost("/pms/folio/charge", ctx => Answer(ctx, b =>
        {
            Payments.Enqueue(b);
            return new JsonObject { ["ok"] = true };
        }));
        _app.MapPost("/cash-shift/list", ctx => Answer(ctx, _ => new JsonObject { ["shifts"] = OpenShifts.DeepClone() }));
        _app.MapPost("/approvals/remote", ctx => Answer(ctx, b => new JsonObject { ["id"] = "ap1", ["status"] = "pending", ["note"] = b["note"]?.DeepClone() }));
        _app.MapGet("/approvals/remote/ap1", ctx => Json(ctx, new JsonObject
        {
            ["id"] = "ap1", ["status"] = Interlocked.Increment(ref _approvalPolls) < 2 ? "pending" : "approved", ["decidedBy"] = new JsonObject { ["name"] = "Mia" },
        }));
        _app.MapPost("/approvals/remote/ap1/apply", ctx => Answer(ctx, _ => new JsonObject
        {
            ["approval"] = new JsonObject { ["bySub"] = "m1", ["byName"] = "Mia", ["byRole"] = "manager", ["kind"] = "discount", ["ticket"] = "tk" },
        }));
    }
}
