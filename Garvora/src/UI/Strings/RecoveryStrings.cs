using Garvora.UI.Localization;

namespace Garvora.UI.Strings;

/// <summary>Texts of the recovery actions shown under a failed device operation.</summary>
public static class RecoveryStrings
{
    public static string ConnectBridge => GarvoraStrings.Get("RecoveryConnectBridge");
    public static string CopyDetails => GarvoraStrings.Get("RecoveryCopyDetails");
    public static string SupportDetails => GarvoraStrings.Get("RecoverySupportDetails");
}
