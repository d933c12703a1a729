namespace DravaTra.Money;

/// <summary>A cash movement of the shift: money put in, paid out, or dropped to the safe/bank. <see cref="Deposit"/> is the fiscal name of a pay-in.</summary>
public enum CashMovementType
{
    PayIn,
    PayOut,
    Drop,
    Deposit = PayIn,
}
