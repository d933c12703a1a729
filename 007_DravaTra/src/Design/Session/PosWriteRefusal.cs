namespace DravaTra.Design.Session;

/// <summary>A write the gate held: where it would have gone and which call asked for it.</summary>
public sealed record PosWriteRefusal(PosWritePoint Point, string Caller);
