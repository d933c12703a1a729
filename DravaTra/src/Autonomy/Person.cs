namespace DravaTra.Autonomy;

/// <summary>A person the offline till knows: the kind of account (<c>staff</c>, <c>owner</c>) and its id.</summary>
public sealed record Person(string Kind, string Id)
{
    /// <summary>The stable key <c>{kind}:{id}</c> that bundles, delegations and PIN records use.</summary>
    public string Key => Kind + ":" + Id;
}
