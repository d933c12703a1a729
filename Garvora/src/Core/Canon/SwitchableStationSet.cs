namespace Garvora.Core.Canon;

/// <summary>A KDS station set the register may switch on for its location; <see cref="Active"/> when it is the one on.</summary>
public sealed record SwitchableStationSet(string Id, string Name, bool Active);
