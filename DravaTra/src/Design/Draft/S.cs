namespace DravaTra.Design.Draft;

/// <summary>Fixed words of the workspace rules.</summary>
public static class S
{
    /// <summary>The name of the <c>default</c> workspace when the file gives it none (the name older files were migrated with).</summary>
    public const string WsDefaultName = "Основное";
}
