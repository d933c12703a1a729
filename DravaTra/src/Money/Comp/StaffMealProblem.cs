namespace DravaTra.Money.Comp;

/// <summary>What keeps a staff meal draft from being closed.</summary>
public enum StaffMealProblem
{
    None,

    /// <summary>A staff meal with no employee picked.</summary>
    NoStaff,

    /// <summary>The note (what was eaten and why) is empty.</summary>
    NoNote,
}
