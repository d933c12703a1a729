namespace Garvora.Core.Support;

/// <summary>Почему не удалась замена смены сотрудника.</summary>
public enum ShiftChangeFailure
{
    Invalid,
    Same,
    Started,
    Locked,
    Duplicate,
    Mismatch,
    NotFound,
    Forbidden,
}
