/*
 * Checks delivery quoting end to end against the in-process cloud API. The typed address is
 * geocoded through the HTTP geocoder, and the coordinates go into the POST /delivery/quote
 * request. The quoted fee then lands both on the ticket's quote and on its cart delivery fee.
 */
using System.Text.Json.Nodes;
using DravaTra.Controller;
using DravaTra.Money;
using DravaTra.OrderLifecycle;
using DravaTra.Stubs.CloudApi;
using Garvora.Core.Staff;

namespace DravaTra.Tests.Controller;

public sealed class DeliveryQuoteGeocodeTests
{
    [Fact]
    public async Task A_typed_address_is_found_by_the_brands_geocoder_and_the_zones_fee_is_quoted()
    {
        await using var cloud = await CloudApiServer.StartAsync();
        // The address is registered with coordinates so the geocoder can find it, and the same
        // latitude is checked later in the request body.
        cloud.Addresses["1 Main St"] = (52.37, 4.89);
        var money = MoneyApi.Of(new StaffApi(new HttpClient(), _ => Task.FromResult(cloud.ApiBase), _ => Task.FromResult("token")));
        var ctl = new PosOrderController(new PosControllerServices { Post = money, IsOnline = () => true, StationId = "st1" },
            new PosControllerOptions { Locale = "en" });
        ctl.StartNewOrder(locationId: "loc1");
        ctl.Taking.Value = ctl.Taking.Value with
        {
            IsDeliveryTicket = true, Delivery = new TakingUi.DeliveryDraft("Ann", "+3161234567", "1 Main St", null, null),
        };

        await ctl.QuoteDeliveryAsync(PosGeocoder.HttpGet(new HttpClient(), cloud.ApiBase, "en"), CancellationToken.None);

        var ui = ctl.Taking.Value;
        Assert.False(ui.Delivery!.GeocodeMissed);
        Assert.Equal(4.5, ui.DeliveryQuote!.Fee);
        Assert.Equal(4.5, ui.DeliveryFeeForCart);
        // The recorded request body is read to confirm the latitude came from the geocoder rather
        // than from the draft.
        var asked = JsonNode.Parse(cloud.Calls.Single(c => c.Call == "POST /delivery/quote").Body)!;
        Assert.Equal(52.37, asked["lat"]!.GetValue<double>());
    }
}
