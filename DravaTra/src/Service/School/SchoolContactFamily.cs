namespace DravaTra.Service.School;

/// <summary>A family found by a child's name or a phone: its account, label, debt and children.</summary>
public sealed record SchoolContactFamily(string AccountId, string Label, long DebtMinor, IReadOnlyList<SchoolStudent> Students);

/// <summary>A child of a family.</summary>
public sealed record SchoolStudent(string Name);
