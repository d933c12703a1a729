namespace DravaTra.Print;

/// <summary>Подписи чека сертификата на языке гостя; порядок параметров — порядок, в котором их передают.</summary>
public sealed record VoucherLabels(
    string Receipt, string Order, string Date, string Subtotal, string Total, string Payment,
    string Cash, string Card, string Other, string GiftCard, string Change, string Thanks);
