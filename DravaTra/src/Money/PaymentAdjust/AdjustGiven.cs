using System.Text.Json.Nodes;

namespace DravaTra.Money.PaymentAdjust;

/// <summary>What the adjust precheck is given about the world: country, network, the day, this till's shift, the raw settings, the operator, the register and the order.</summary>
public sealed class AdjustGiven
{
    public string Country { get; set; } = "";
    public bool Online { get; set; }
    /// <summary>Local day "yyyy-MM-dd".</summary>
    public string Today { get; set; } = "";
    public string? CurrentShiftId { get; set; }
    public JsonNode? Settings { get; set; }
    public AdjustOperator Operator { get; set; } = new(false, null);
    public AdjustKkt Kkt { get; set; } = new(null, false, false);
    public AdjustOrder? Order { get; set; }
}
