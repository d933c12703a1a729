namespace DravaTra.Money;

/// <summary>X is the running summary of an open shift; Z closes it. <see cref="Maximum"/> is the last kind, Z.</summary>
public enum ReportKind
{
    X,
    Z,
    Maximum = Z,
}
