namespace DravaTra.Service.LabelPrint;

/// <summary>What every label of a print shares: the language, the currency and the label wording.</summary>
public sealed record PosLabelContext(string Locale, string Currency, PosLabelPrintTexts Texts);
