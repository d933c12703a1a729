namespace DravaTra.Print;

/// <summary>The level a print-document setting is kept at, from the widest to the narrowest.</summary>
public enum PrintDocLevel
{
    /// <summary>The brand's master settings.</summary>
    Master,
    /// <summary>A workspace (a till screen layout shared by several tills).</summary>
    Workspace,
    /// <summary>A page of the workspace.</summary>
    Page,
    /// <summary>One till.</summary>
    Station,
}
