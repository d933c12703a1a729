namespace DravaTra.Host;

/// <summary>The values a remote approval request is matched by, written on the same scale the approving app uses.</summary>
public static class RemoteApprovalFingerprint
{
    /// <summary>A discount percent on the 0–100 scale, rounded to <paramref name="decimals"/> places (half away from zero).</summary>
    public static double ApprovalPct(double percent, int decimals) =>
        Math.Round(Math.Clamp(double.IsNaN(percent) ? 0 : percent, 0, 100), Math.Clamp(decimals, 0, 4), MidpointRounding.AwayFromZero);
}
