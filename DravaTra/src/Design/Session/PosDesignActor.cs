namespace DravaTra.Design.Session;

/// <summary>Who a design change is credited to: the person's id, name and role code.</summary>
public sealed record PosDesignActor(string? Sub, string? Name, string Role);
