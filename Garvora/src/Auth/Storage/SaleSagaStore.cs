namespace Garvora.Auth.Storage;

/// <summary>Sale sagas of the register, under <c>{root}/sagas/sale</c>.</summary>
public static class SaleSagaStore
{
    public static SagaStore CreateDefault(string root) => new(Path.Combine(root, "sagas", "sale"));
}
