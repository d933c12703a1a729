using System.Text.Json.Serialization;

namespace Garvora.Core.Models;

/// <summary>One person of <c>staff/employees.json</c>: employee id, sign-in sub and name.</summary>
public sealed class EmployeeEntry
{
    [JsonPropertyName("employee")] public string Employee { get; init; } = "";
    [JsonPropertyName("sub")] public string? Sub { get; init; }
    [JsonPropertyName("name")] public string? Name { get; init; }
    [JsonPropertyName("role")] public string? Role { get; init; }
}

/// <summary>The file <c>users/{owner}/staff/employees.json</c>.</summary>
public sealed class EmployeesIndex
{
    [JsonPropertyName("employees")] public List<EmployeeEntry> Employees { get; init; } = [];
}
