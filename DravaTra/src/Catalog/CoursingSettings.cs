using System.Globalization;
using System.Text.Json.Nodes;

namespace DravaTra.Catalog;

/// <summary>Coursing at a location: whether lines carry courses, the course new lines get, and the courses' own names.</summary>
public sealed record CoursingSettings(bool On, int DefaultCourse, IReadOnlyList<string> Names)
{
    public static CoursingSettings Off { get; } = new(false, 1, []);

    /// <summary>Most courses a ticket counts.</summary>
    public const int MaxCourse = 5;

    /// <summary>The course's own name; null when the settings name it not (the screen then numbers it).</summary>
    public string? NameOf(int course) =>
        course >= 1 && course <= Names.Count && !string.IsNullOrWhiteSpace(Names[course - 1]) ? Names[course - 1].Trim() : null;

    /// <summary>The course after <paramref name="course"/>, back to the first after the last.</summary>
    public int Next(int course) => course >= Math.Max(MaxCourse, Names.Count) ? 1 : course + 1;

    /// <summary>Reads <c>coursing</c> (<c>{on, defaultCourse, names}</c>).</summary>
    public static CoursingSettings Of(JsonObject? o) => o is null ? Off : new(
        ViewJson.Bool(o["on"]) ?? false,
        Math.Clamp(ViewJson.Int(o["defaultCourse"]) ?? 1, 1, MaxCourse),
        ViewJson.Strings(o["names"]));

    public override string ToString() =>
        On ? "on:" + DefaultCourse.ToString(CultureInfo.InvariantCulture) + ":" + string.Join('|', Names) : "off";
}
