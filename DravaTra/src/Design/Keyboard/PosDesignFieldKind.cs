namespace DravaTra.Design.Keyboard;

/// <summary>What a design text field holds, which decides the keyboard it gets and its limits.</summary>
public enum PosDesignFieldKind
{
    /// <summary>Free text typed on the register.</summary>
    Register,
    /// <summary>A search over names.</summary>
    Names,
    /// <summary>A free search or note.</summary>
    Text,
    /// <summary>A button's label.</summary>
    Label,
    /// <summary>A label shown on screen as typed.</summary>
    DisplayLabel,
    /// <summary>Digits only.</summary>
    Numeric,
}
