namespace Garvora.Auth.UI;

/// <summary>The launch switch that opens the register in the safe view (screen design switched off): <c>--safe-view</c>.</summary>
public static class PosDesignSafeView
{
    public const string Switch = "--safe-view";

    /// <summary>True when the arguments carry the switch (any case, also as <c>/safe-view</c>).</summary>
    public static bool InArgs(IEnumerable<string> args) =>
        args.Any(a => string.Equals(a.Trim(), Switch, StringComparison.OrdinalIgnoreCase)
                      || string.Equals(a.Trim(), "/" + Switch[2..], StringComparison.OrdinalIgnoreCase));
}
