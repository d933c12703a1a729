using DravaTra.Controller;

namespace Garvora.UI.Controls;

/// <summary>
/// The customer panel's state: open or not, the tab shown ("find" or "card"), the card of the
/// attached customer, and whether the customer directory is off or its sources are still loading.
/// </summary>
public sealed record PosCustomerUi(bool Open, string Tab, PosCustomerCard Card, bool DirectoryOff, bool LoadingSources);
