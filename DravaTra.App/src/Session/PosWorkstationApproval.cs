using Garvora.Core.Support;
using DravaTra.Money;

namespace DravaTra.App.Session;

/// <summary>Одобрение администратора для команд блокировки рабочего места; отказ — действие не выполняется.</summary>
public static class PosWorkstationApproval
{
    /// <summary>Тег действия в команде одобрения.</summary>
    public static string Wire(PosWorkstationAction a) => a switch
    {
        PosWorkstationAction.Enable => "enable",
        PosWorkstationAction.Disable => "disable",
        PosWorkstationAction.Maintenance => "maintenance",
        PosWorkstationAction.Relock => "relock",
        PosWorkstationAction.Exit => "exit",
        PosWorkstationAction.AutostartOn => "autostart-on",
        _ => "autostart-off",
    };

    /// <summary>Можно ли выполнить команду; false = одобрение не получено. Command = workstation-lock:&lt;тег&gt;.</summary>
    public static async Task<bool> AskAsync(PosOperatorModel op, PosWorkstationAction action, bool enabled, ICoreLog? log)
    {
        // Actions that need no admin in the current enabled state run without asking.
        if (!PosWorkstationLock.NeedsAdmin(action, enabled))
            return true;
        // Sent as ShiftSettlement approval; Wire maps any action not listed to autostart-off.
        var r = await op.RequestApprovalAsync(ApprovalKind.ShiftSettlement, "workstation-lock:" + Wire(action));
        log?.Info("pos-lock", "одобрение " + Wire(action) + ": " + (r == null ? "нет" : "да role=" + (r.ByRole ?? "?")));
        // A null result means no approval, and the caller must not run the action.
        return r != null;
    }
}
