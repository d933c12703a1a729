namespace Garvora.Core.Support;

/// <summary>Отрывной купон подарочного сертификата: код, заголовок, подписи кода и суммы и сама сумма.</summary>
public sealed record VoucherCoupon(string Code, string Title, string CodeLabel, string AmountLabel, double Amount);
