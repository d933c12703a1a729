using DravaTra.Autonomy;

namespace Garvora.Sync.Autonomy;

/// <summary>
/// A person on the offline till's roster: who, the name to show, whether the person was added on
/// this register only (<see cref="Local"/>), and whether a PIN is set so the till can be unlocked.
/// </summary>
public sealed record PosOperator(Person Person, string Name, bool Local, bool PinReady);
