namespace DravaTra.Service.Training;

/// <summary>Who switched training mode on: the approver's account id and name.</summary>
public sealed record PosTrainingBy(string? Sub, string? Name);
