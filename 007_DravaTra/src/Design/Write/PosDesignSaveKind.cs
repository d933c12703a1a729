namespace DravaTra.Design.Write;

public enum PosDesignSaveKind
{
}
