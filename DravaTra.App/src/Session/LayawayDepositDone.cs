using DravaTra.Controller;

namespace DravaTra.App.Session;

/// <summary>Итог пополнения рассрочки, запрошенного с телефона.</summary>
/// <param name="Ok">Пополнение проведено.</param>
/// <param name="Created">Признак создания записи пополнения.</param>
/// <param name="Result">Результат операции пополнения.</param>
/// <param name="AmountMinor">Сумма пополнения.</param>
public sealed record LayawayDepositDone(bool Ok, bool Created, LayawayDepositResult Result, long AmountMinor);
