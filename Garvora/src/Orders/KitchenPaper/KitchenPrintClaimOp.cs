using System.Text.Json.Nodes;

namespace Garvora.Orders.KitchenPaper;

/// <summary>
/// A claim on a station's next batch, written to the order as <c>kitchenPrintOp</c>: the cloud takes it only while
/// the station's entry still counts <see cref="Expect"/> batches, and then records the op, the device and the lines.
/// </summary>
public sealed class KitchenPrintClaimOp(string station, string opId, double expect, string deviceId, string at, JsonArray lines)
{
    /// <summary>The station key in <c>kitchenPrints</c>.</summary>
    public string Station { get; } = station;
    public string OpId { get; } = opId;
    public double Expect { get; } = expect;
    public string DeviceId { get; } = deviceId;
    /// <summary>ISO-8601 UTC time of the claim.</summary>
    public string At { get; } = at;

    /// <summary><c>{station, opId, expect, by, at[, l]}</c>; the printed-line record only when <paramref name="withLines"/>.</summary>
    public JsonObject ToJson(bool withLines)
    {
        var o = new JsonObject { ["station"] = Station, ["opId"] = OpId, ["expect"] = Expect, ["by"] = DeviceId, ["at"] = At };
        if (withLines) o["l"] = lines.DeepClone();
        return o;
    }
}
