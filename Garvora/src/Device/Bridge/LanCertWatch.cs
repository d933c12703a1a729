namespace Garvora.Device.Bridge;

/// <summary>The last certificate change any pinned bridge call met (null until one happens).</summary>
public sealed class LanCertWatch
{
    public static LanCertWatch Default { get; } = new();

    public StateCell<LanCertChange?> Changed { get; } = new(null);
}
