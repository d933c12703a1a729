namespace DravaTra.Taking;

/// <summary>A key of the quantity keypad: digits, double zero, the decimal separator, backspace, clear, the count key and Enter.</summary>
public enum PosNumpadKey
{
    D0, D1, D2, D3, D4, D5, D6, D7, D8, D9,
    D00,
    Decimal,
    Back,
    Clear,
    Qty,
    Enter,
}
