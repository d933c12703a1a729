namespace DravaTra.Taking.LineStaff;

/// <summary>How assigning staff to lines ended: applied, refused because the order is paid, or failed.</summary>
public enum LineStaffApplyResult
{
    Ok,
    Paid,
    Failed,
}
