namespace DravaTra.Host;

/// <summary>
/// A location's age check: on or off, the age asked, and what it applies to (categories and single items of the menu).
/// </summary>
public sealed record AgeCheckSettings(bool On, int MinAge, IReadOnlyList<string> CategoryIds, IReadOnlyList<string> ItemIds)
{
    public static AgeCheckSettings Off { get; } = new(false, 18, [], []);
}

/// <summary>The location sells alcohol under the state alcohol register: alcohol lines ask the age (<see cref="MinAge"/>).</summary>
public sealed record EgaisSettings(bool On, int MinAge = 18)
{
    public static EgaisSettings Off { get; } = new(false);
}
