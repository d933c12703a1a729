using System.Diagnostics;
using Garvora.Core.Json;
using Garvora.Core.Models;
using Garvora.Core.Net;
using Garvora.Core.Session;
using Garvora.Core.Support;
using Garvora.Orders.Data;

namespace DravaTra.App.Session;

/// <summary>
/// Бюджет ожидания сети перед показом экрана кассы при старте. Шаг, который не уложился в бюджет,
/// доживает в фоне, а его ошибки пишутся в журнал. Кроме того, собирает личность кассира без
/// обращения к серверу.
/// </summary>
public static class PosStartBudget
{
    /// <summary>
    /// Потолок ожидания шагов старта перед показом кассы.
    /// </summary>
    public static readonly TimeSpan LocalBudget = TimeSpan.FromMilliseconds(1500);

    /// <summary>
    /// Ждёт задачу шага не дольше остатка бюджета. Возвращает <c>true</c>, если задача завершилась
    /// в бюджет (ошибка при этом пишется в журнал). Не завершилась — задача доживает в фоне,
    /// её ошибки наблюдаются и пишутся в журнал, а метод возвращает <c>false</c>.
    /// </summary>
    public static async Task<bool> WithinAsync(
        Task task, Stopwatch clock, TimeSpan budget, ICoreLog log, string what,
        CancellationToken ct = default)
    {
        // If the clock has already used up the budget, the remainder is zero or negative and there
        // is no wait at all; only the current state of the task counts.
        TimeSpan left = budget - clock.Elapsed;
        if (!task.IsCompleted && left > TimeSpan.Zero)
        {
            // The linked source lets caller cancellation end the wait early. Cancelling it below
            // stops the delay once the task wins.
            using var stop = CancellationTokenSource.CreateLinkedTokenSource(ct);
            await Task.WhenAny(task, Task.Delay(left, stop.Token)).ConfigureAwait(false);
            // Task.WhenAny does not throw when the delay is cancelled, so this cancellation ends
            // only the timer, never the step.
            await stop.CancelAsync().ConfigureAwait(false); // таймер не держит разговор зря.
        }
        // A cancelled task also counts as completed here, and it returns true without any log
        // entry.
        if (task.IsCompleted)
        {
            // Завершилась — но с ошибкой: без записи в журнал сбой плохо отличался бы от «вовсе не спросили».
            if (task.IsFaulted)
                log.Warn("session", "старт: " + what, task.Exception?.InnerException ?? task.Exception);
            return true;
        }
        log.Info("session", $"старт: «{what}» ждёт сеть дольше {budget.TotalMilliseconds:0} мс — экран кассы открыт, шаг доживает в фоне");
        // The observer is not awaited, so a late failure reaches the log instead of going
        // unobserved.
        _ = ObserveAsync(task, log, what);
        return false;
    }

    /// <summary>Дожидается всех переданных задач, глотая их ошибки.</summary>
    public static async Task DrainAsync(IReadOnlyCollection<Task> pending)
    {
        // Tasks are awaited in turn and every exception is dropped, including cancellation, so
        // this never throws.
        foreach (Task task in pending)
        {
            try { await task.ConfigureAwait(false); }
            catch (Exception) { }
        }
    }

    /// <summary>Наблюдает задачу шага, не вписавшегося в бюджет, чтобы её отказ
    /// попал в журнал, а не остался ненаблюдаемым.</summary>
    private static async Task ObserveAsync(Task task, ICoreLog log, string what)
    {
        try { await task.ConfigureAwait(false); }
        catch (OperationCanceledException) { /* отмена — не сбой. */ }
        catch (Exception ex) { log.Warn("session", "старт (в фоне): " + what, ex); }
    }

    /// <summary>
    /// Собирает личность кассира из связки «жетон + копия реестра сотрудников», не трогая
    /// сервер. Имя берётся из жетона, а без него — из части адреса почты до <c>@</c>.
    /// Нет <c>sub</c> в жетоне — возвращает <c>null</c>.
    /// </summary>
    public static StaffIdentity? LocalIdentity(string idToken, string? employeesJson)
    {
        string? sub = Jwt.Claim(idToken, "sub");
        if (string.IsNullOrWhiteSpace(sub)) return null;
        // A token with no owner claim makes the cashier their own owner.
        string ownerId = SessionClaims.OwnerId(idToken) ?? sub; // владельца в жетоне нет — владелец он сам.
        string? email = Jwt.Claim(idToken, "email");
        int at = email?.IndexOf('@') ?? -1;
        string? claimedName = Jwt.Claim(idToken, "name") is { Length: > 0 } n ? n : (at > 0 ? email![..at] : null);
        string? role = Jwt.Claim(idToken, "custom:role") is { Length: > 0 } r ? r : null;
        EmployeeEntry? entry = null;
        if (employeesJson is not null)
        {
            // If several entries share the sub, the first one wins.
            try { entry = GarvoraJson.Deserialize<EmployeesIndex>(employeesJson)?.Employees.FirstOrDefault(x => x.Sub == sub); }
            catch (Exception) { entry = null; } // битая копия — как пустая: имя даст жетон.
        }
        StaffIdentity id = StaffRepository.Resolve(sub, ownerId, entry, claimedName, role);
        // Имя считается личным, если оно есть в реестре или не совпадает с частью адреса почты.
        bool mail = at > 0 && string.Equals(id.Name, email![..at], StringComparison.OrdinalIgnoreCase);
        return id with { IsPersonName = !string.IsNullOrWhiteSpace(entry?.Name) || (id.Name != "—" && !mail) };
    }
}
