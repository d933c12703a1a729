namespace DravaTra.Service.Appointments;

/// <summary>How a delivery order is paid.</summary>
public static class PosDeliveryPay
{
    /// <summary>Cash to the courier, card to the courier, or paid online; in the order the picker shows them.</summary>
    public static IReadOnlyList<string> All { get; } = ["cash", "card-on-delivery", "online"];
}
