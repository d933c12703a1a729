namespace Garvora.Core.Support;

/// <summary>
/// Подписи листа Tax Free (A4 для печати из браузера) на языке кассы: заголовки для своего документа и
/// для формы оператора, реквизиты продавца и туриста, столбцы таблицы товаров, итог, пометка о
/// приблизительном НДС, отметка таможни и подписи сторон.
/// </summary>
public sealed record DocLabels(
    string TitleDocument, string TitleOperator, string Number, string FormNumber, string Receipt,
    string Seller, string SellerTaxId, string SellerAddress, string MerchantId, string Operator,
    string Tourist, string Passport, string PassportCountry, string ResidenceCountry,
    string ColNo, string ColName, string ColArticle, string ColUnit, string ColQty, string ColVat, string ColTotal,
    string UnitPcs, string Total, string ApproxNote, string CustomsMark, string SellerSign, string TouristSign);
