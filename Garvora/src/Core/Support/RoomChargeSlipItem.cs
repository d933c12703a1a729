namespace Garvora.Core.Support;

/// <summary>Строка бланка начисления на номер: название, количество и сумма строки.</summary>
public sealed record RoomChargeSlipItem(string Name, double Quantity, double Total);
