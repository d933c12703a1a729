using DravaTra.Money;

namespace DravaTra.App.Session;

/// <summary>Просьба о сдвиге смены (§29 wiki): смена выбрана — время и причина — идёт отправка — кто сейчас вошёл и смен нет. Кассирская сеть та же, что у чаевых.</summary>
public sealed record ShiftChangeUiState(
    bool Open = false,
    bool Loading = false,
    bool Busy = false,
    string Name = "",
    IReadOnlyList<WorkShift>? Shifts = null,
    string? SelectedId = null,
    string Start = "",
    string End = "",
    string Reason = "",
    string IdempotencyKey = "",
    string? SubjectSub = null,
    string? Empty = null,
    string? Error = null)
{
    /// <summary>Выбранная плитка (<c>null</c>, когда не открыто или смены нет).</summary>
    public WorkShift? Selected =>
        Shifts?.FirstOrDefault(s => s.Id == SelectedId);
}
