namespace DravaTra.Design.Session;

/// <summary>The places the register writes to the outside world (devices, fiscal memory) that a write gate can hold.</summary>
public enum PosWritePoint
{
    BridgePair,
    Fiscal,
    FiscalPrint,
    FrKktWrite,
    OpenDrawer,
    PrintKitchen,
}
