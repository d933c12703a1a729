namespace Garvora.Core.Support;

/// <summary>Почему не удалось заявить чаевые. Locked/NoShift — те же значения под прежними именами.</summary>
public enum TipDeclareFailure
{
    Forbidden,
    PayrollLocked,
    NotPresent,
    Locked = PayrollLocked,
    NoShift = NotPresent,
}
