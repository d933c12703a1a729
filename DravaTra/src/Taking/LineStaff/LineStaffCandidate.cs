namespace DravaTra.Taking.LineStaff;

/// <summary>A staff member offered for lines: sub, name, and whether they already hold some of the lines (shown as the master).</summary>
public sealed record LineStaffCandidate(string Sub, string Name, bool Master);
