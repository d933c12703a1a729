namespace Garvora.Core.Config;

/// <summary>
/// The cloud circuit a brand record lives on. It picks the admin locale segment, the token kind
/// some handoffs send and how soon long-lived sockets rotate (<see cref="Yc"/> rotates sooner).
/// </summary>
public enum BrandCircuit
{
    Vendor,
    Yc,
    Ceramic,
    Russia,
    Ru,
    RuCis,
    Demo,
}
