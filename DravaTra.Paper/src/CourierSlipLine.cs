namespace DravaTra.Paper;

/// <summary>
/// Строка состава на бланке курьера: название с количеством, необязательная
/// единица измерения и необязательные подробности под строкой.
/// </summary>
public sealed record CourierSlipLine(
    string Name, double Qty,
    string? Unit = null, IReadOnlyList<string>? Details = null);
