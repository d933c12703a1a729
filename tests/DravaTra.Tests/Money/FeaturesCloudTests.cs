using System.Text.Json.Nodes;
using DravaTra.Catalog;
using DravaTra.Money;
using DravaTra.Money.FreePrice;
using DravaTra.Money.GiftReceipt;
using DravaTra.Money.TaxFree;
using DravaTra.Stubs.CloudApi;
using DravaTra.Sync;
using Garvora.Core.Models;
using Garvora.Core.Staff;
using Garvora.Orders.Hall;
using Garvora.Orders.Pay;

namespace DravaTra.Tests.Money;

public sealed class FeaturesCloudTests : IAsyncLifetime
{
    /// <summary>
    /// Assigned in InitializeAsync, so it is never null inside a test.
    /// </summary>
    private CloudApiServer _cloud = null!;
    private MoneyPost _money = null!;

    public async Task InitializeAsync()
    {
        _cloud = await CloudApiServer.StartAsync();
        _money = MoneyApi.Of(new StaffApi(new HttpClient(), _ => Task.FromResult(_cloud.ApiBase), _ => Task.FromResult("id-token")));
    }

    public async Task DisposeAsync() => await _cloud.DisposeAsync();

    [Fact]
    public async Task Tax_free_form_is_issued_for_the_goods_and_a_refusal_keeps_its_code()
    {
        // Total 130: a coat at 120 with 19 % VAT and a service at 10.
        _cloud.TaxFreeReceipts = JsonNode.Parse("""
            [{"id":"s1","type":"sale","number":7,"currency":"EUR","total":130,"locationId":"loc1",
              "items":[{"idx":0,"name":"Coat","qty":1,"total":120,"vatRatePct":19,"vat":19.16},{"idx":1,"name":"Repair","qty":1,"total":10,"kind":"service"}]}]
            """)!.AsArray();
        var client = new PosTaxFreeClient(_money);
        var receipt = Assert.Single(await client.ReceiptsAsync("loc1", default));
        // The default settings, switched on, are checked for country "DE".
        var check = PosTaxFree.Check(receipt, [receipt], TaxFreeSettings.Default with { Enabled = true }, "DE");
        Assert.True(check.Ok);
        var tourist = new TaxFreeTourist("Ann Lee", "x1234567", "US", "US");
        var mark = await client.IssueAsync(PosTaxFree.IssueBody("loc1", receipt.Id, PosTaxFree.OpId(receipt.Id, "issue", 0), "document", "self", null, tourist, check), default);
        // Only the goods count toward the tax-free total: 120 on one line, index 0. The passport
        // is kept as its last four characters.
        Assert.Equal((true, "4567", 120m, 0), (mark.Issued, mark.PassportLast4, mark.GoodsTotal, Assert.Single(mark.Lines)));
        _cloud.TaxFreeRefusal = "already_issued";
        // The refusal code set on the cloud surfaces as the exception's Code.
        var refused = await Assert.ThrowsAsync<TaxFreeException>(() => client.VoidAsync(PosTaxFree.VoidBody("loc1", "s1", "op", null), default));
        Assert.Equal("already_issued", refused.Code);
    }

    [Fact]
    public async Task Unknown_barcode_becomes_an_item_or_asks_for_a_pin()
    {
        var client = new PosBarcodeNewItemClient(_money);
        // The padded name is padded on purpose; the item is created trimmed, with the barcode as
        // its id after "it_".
        var body = PosBarcodeUnknown.CreateBody("own1", "loc1", "4600000000017", " Candle ", 4.5, null, null, null, "goods", "op1", null);
        var created = Assert.IsType<BarcodeNewItemOutcome.Created>(await client.CreateAsync(body, default));
        Assert.Equal(new BarcodeNewItem("it_4600000000017", "Candle", 4.5, "goods"), created.Item);
        // A 403 with "pin_required" becomes a refusal with reason "denied" and NeedsPin set.
        _cloud.NewItemRefusal = (403, "pin_required");
        var refused = await client.CreateAsync(body, default);
        Assert.True(refused is BarcodeNewItemOutcome.Refused { Reason: "denied", NeedsPin: true });
    }

    [Fact]
    public async Task Receipt_copy_goes_out_after_the_sale_unless_the_fiscal_operator_sends_it()
    {
        // Receipt sending runs against its own MoneyApiServer, not the per-test cloud.
        await using var money = await MoneyApiServer.StartAsync();
        var client = new ReceiptSendClient(MoneyApi.Of(new StaffApi(new HttpClient(), _ => Task.FromResult(money.ApiBase), _ => Task.FromResult("t"))));
        var email = new ReceiptContact(ReceiptContactKind.Email, "ann@example.com");
        var sale = new Receipt { Id = "r9", LocationId = "loc1" };
        // With the first flag true, the copy is left to the fiscal operator and the email is
        // returned as-is. With it false, the copy is sent and the contact comes back masked. A
        // phone contact fails as invalid.
        Assert.Equal(new ReceiptDelivery.Ofd("ann@example.com"), await ReceiptSendDelivery.AfterSaleAsync(email, true, false, _ => Task.FromResult<Receipt?>(sale), client, "en", null, default));
        Assert.Equal(new ReceiptDelivery.Sent("a***"), await ReceiptSendDelivery.AfterSaleAsync(email, false, false, _ => Task.FromResult<Receipt?>(sale), client, "en", null, default));
        Assert.Equal(new ReceiptDelivery.Failed(ReceiptSendError.InvalidContact), await ReceiptSendDelivery.AfterSaleAsync(
            new ReceiptContact(ReceiptContactKind.Phone, "+79001112233"), false, false, _ => Task.FromResult<Receipt?>(sale), client, "en", null, default));
    }

    [Fact]
    public async Task Refund_without_receipt_asks_a_manager_then_records_and_resumes()
    {
        var approvals = new List<string>();
        var attempts = new List<NoReceiptRefundRequest>();
        // The menu holds one mug at 6. Inventory maps the scanned barcode to it.
        var menu = new CdnCategory { Items = [new CdnMenuItem { Id = "m1", Name = "Mug", Price = 6, PosCode = "777" }] };
        // The cashier cannot void, but a manager can. Every approval request is granted by a
        // manager and recorded.
        var flow = new RefundNoReceiptFlow(new RefundNoReceiptPorts
        {
            LocationId = () => "loc1", Currency = () => "EUR", Locale = () => "en", StationMode = () => false, Online = () => true,
            OpenShiftId = () => "sh1", Permissions = () => new RolePermissions { CanVoid = false }, Country = () => "DE",
            PermissionsOfRole = role => new RolePermissions { CanVoid = role == "manager" }, Menu = () => [menu],
            Inventory = _ => Task.FromResult<IReadOnlyDictionary<string, string>>(new Dictionary<string, string> { ["4006381333931"] = "m1" }),
            RequestApproval = d => { approvals.Add(d); return Task.FromResult<ReceiptApproval?>(new ReceiptApproval { BySub = "boss", ByRole = "manager" }); },
            BuildAudit = a => new ReceiptAudit { Approval = a },
            Submit = (req, progress, _) =>
            {
                // The first attempt reports progress and then throws. Later attempts return the
                // same progress with a fiscal outcome.
                attempts.Add(req);
                var done = new NoReceiptRefundProgress(new Receipt { Id = "rf1", Type = "refund", Total = -16 }, true, attempts.Count > 1,
                    attempts.Count > 1 ? new FiscalOutcome(true, false, null) : null);
                progress.Report(done);
                return attempts.Count > 1 ? Task.FromResult(done) : throw new HttpRequestException("fiscal timeout");
            },
            FiscalMessage = _ => "printed", Recorded = _ => Task.CompletedTask, NewOpBase = () => "op-1", Log = (_, _) => { },
        });
        flow.Open();
        // The scan adds the mug. A free line has no price yet, so submitting is blocked.
        flow.Scan("4006381333931");
        flow.Edit(f => RefundNoReceipt.AddFree(f, "Item"));
        var free = flow.State.Value.Form!.Lines[1].Key;
        Assert.False(flow.CanSubmit);
        flow.Edit(f => RefundNoReceipt.SetPrice(f, free, "10"));
        // With the free line priced, the form needs senior approval and will restock.
        Assert.True(flow.State.Value.Form is { NeedsSenior: true, Restock: true } && flow.CanSubmit);
        await flow.SubmitAsync();
        // The failed attempt still leaves its reported progress on the form.
        Assert.NotNull(flow.State.Value.Form!.Progress);
        Assert.StartsWith("The refund failed", flow.State.Value.Form!.Error);
        flow.Edit(f => RefundNoReceipt.Remove(f, free));
        // Removing the free line leaves two lines on the form.
        Assert.Equal(2, flow.State.Value.Form!.Lines.Count);
        await flow.SubmitAsync();
        // The receipt's total of 16 shows up in the done text. Approval was asked only once across
        // both submits, and the retry keeps op base "op-1".
        Assert.Equal(("Refunded 16.00\u00A0€ · printed", 1, "op-1"), (flow.State.Value.Done, approvals.Count, attempts[1].OpBase));
        Assert.NotNull(attempts[1].Resume);
        // After success the form is closed.
        Assert.Null(flow.State.Value.Form);
    }
}
