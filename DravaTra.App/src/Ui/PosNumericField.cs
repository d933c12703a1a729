using System.Windows;

namespace DravaTra.App.Ui;

/// <summary>
/// Marks a text field as numeric so the till's numpad writes into it: the numpad targets only marked
/// fields, and a decimal mark lets it type the decimal separator.
/// </summary>
public static class PosNumericField
{
    /// <summary>Unset on ordinary fields; false for whole numbers, true for decimals.</summary>
    private static readonly DependencyProperty DecimalProperty = DependencyProperty.RegisterAttached(
        "Decimal", typeof(bool?), typeof(PosNumericField), new PropertyMetadata(null));

    /// <summary>Marks <paramref name="field"/> numeric, with or without decimals.</summary>
    public static void Set(DependencyObject field, bool decimalInput) => field.SetValue(DecimalProperty, decimalInput);

    /// <summary>True for a field marked numeric.</summary>
    public static bool Is(DependencyObject field) => field.GetValue(DecimalProperty) is bool;

    /// <summary>True for a numeric field that takes decimals.</summary>
    public static bool Decimal(DependencyObject field) => field.GetValue(DecimalProperty) is true;
}
