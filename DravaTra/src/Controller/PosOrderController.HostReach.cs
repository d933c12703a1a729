using DravaTra.Money;

namespace DravaTra.Controller;

public sealed partial class PosOrderController
{
    /// <summary>The money API the hosts (checkout, line moves) reach the cloud through.</summary>
    internal MoneyPost? HostPost => _services.Post;

    /// <summary>The register's fiscal channel the checkout's sale goes through; null without one.</summary>
    internal Garvora.Orders.Signals.PosFiscalChannel? HostFiscal => _services.Fiscal;

    /// <summary>Whether the cloud answers (true when the register does not say).</summary>
    internal bool HostOnline => _services.IsOnline?.Invoke() != false;
}
