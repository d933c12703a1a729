namespace DravaTra.App.Design.CustomerScreen;

/// <summary>
/// Der eine Stand, den <see cref="PosCsSection"/> hält, und woher er stammt.
/// </summary>
public sealed record PosCsEditable(System.Text.Json.Nodes.JsonObject Section, string Source);
