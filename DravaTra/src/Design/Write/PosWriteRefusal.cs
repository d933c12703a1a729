using DravaTra.Design.Session;

namespace DravaTra.Design.Write;

/// <summary>A write the gate held: where it would have gone and which call asked for it.</summary>
public sealed record PosWriteRefusal(PosWritePoint Point, string Caller);
