using Garvora.Device.Bridge;
using Garvora.UI.Localization;

namespace DravaTra.Bridge;

/// <summary>What the bridge screen shows: the local bridge, whether the LAN section opens by itself and its note.</summary>
public sealed record BridgeScreen(BridgeScreenLocal Local, bool LanExpanded, BridgeScreenLanNote LanNote);

/// <summary>The bridge screen's layout from the local probe and the LAN pair.</summary>
public static class BridgeScreenState
{
    /// <remarks>
    /// The LAN section opens by itself while a LAN step needs the person (<paramref name="lanActive"/>:
    /// a fingerprint to confirm, a changed certificate, pairing under way or an error), or once the
    /// probe found no local bridge and none is paired. A paired LAN bridge next to a local one is the
    /// backup; with no local bridge found and none paired, the section says that none is set up.
    /// </remarks>
    public static BridgeScreen Of(int? localPort, bool localChecked, bool paired, bool lanActive)
    {
        var local = localPort is not null ? BridgeScreenLocal.Connected
            : localChecked ? BridgeScreenLocal.Missing : BridgeScreenLocal.Checking;
        var note = paired ? (local == BridgeScreenLocal.Connected ? BridgeScreenLanNote.Back : BridgeScreenLanNote.None)
            : local == BridgeScreenLocal.Missing ? BridgeScreenLanNote.Given : BridgeScreenLanNote.None;
        return new BridgeScreen(local, lanActive || local == BridgeScreenLocal.Missing && !paired, note);
    }
}
