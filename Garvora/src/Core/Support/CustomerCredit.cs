namespace Garvora.Core.Support;

/// <summary>
/// Баланс счёта покупателя (по телефону): больше нуля — на счету кредит, меньше — покупатель должен.
/// <paramref name="ComputedAt"/> — когда сервер посчитал баланс (ISO 8601), null — неизвестно.
/// </summary>
public sealed record CustomerCredit(double Balance, string? ComputedAt);
