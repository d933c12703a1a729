namespace DravaTra.Money.NetworkReturn;

/// <summary>What a tap on the quantity preset's main button does: arm a quantity, disarm it, or open "other".</summary>
public enum PosChoicePresetAction
{
    ARM_QTY,
    DISARM_QTY,
    OPEN_OTHER,
}
