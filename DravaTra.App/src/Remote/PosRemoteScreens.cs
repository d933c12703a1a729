// Remote support render reporting: the screen name a host reports for what
// the operator sees. A checkout on top is `payment`; otherwise the shell's
// top route names its message-catalog screen, or falls through to itself.

namespace DravaTra.App.Remote;

public static class PosRemoteScreens {
  public const string Taking = "taking";

  /// A checkout on top wins ("payment"); otherwise the shell top's own render
  /// name, or "taking".
  public static string Screen(string? topRoute, bool paying) =>
    paying ? Payment : string.IsNullOrEmpty(topRoute) ? Taking : Of(topRoute);

  /// Shell top's route to its message-catalog render name. The host renders
  /// what the operator sees: the lock screen (its catalog name), the workspace
  /// home — not whichever route is underneath it.
  public static string Of(string route) => route switch {
    "pos-remote-lock" => "register-lock",
    "hall-panel" => "hall",
    "pos-weigh" => "weigh",
    "pos-age-check" => "age-check",
    "pos-stop-list" => "stop-list",
    "pos-workspace" => "workspace",
    "support-diag-self" => "support-diag",
    _ => route,
  };

  private const string Payment = "payment";
}
