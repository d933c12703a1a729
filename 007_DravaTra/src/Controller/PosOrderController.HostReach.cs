using DravaTra.Money;

namespace DravaTra.Controller;

public sealed partial class PosOrderController
{
    /// <summary>The money API the hosts (checkout, line moves) reach the cloud through.</summary>
    internal MoneyPost? HostPost => _services.Post;

    /// <summary>Whether the cloud answers (true when the register does not say).</summary>
    internal bool HostOnline => _services.IsOnline?.Invoke() != false;
}
