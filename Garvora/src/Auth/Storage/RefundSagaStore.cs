namespace Garvora.Auth.Storage;

/// <summary>Refund sagas of the register, under <c>{root}/sagas/refund</c>.</summary>
public static class RefundSagaStore
{
    public static SagaStore CreateDefault(string root) => new(Path.Combine(root, "sagas", "refund"));
}
