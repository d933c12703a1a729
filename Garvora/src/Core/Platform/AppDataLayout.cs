namespace Garvora.Core.Platform;

/// <summary>The application's data folder: every local file of the app lives under <see cref="Root"/>.</summary>
public sealed class AppDataLayout
{
    public AppDataLayout(string root)
    {
        Root = Path.GetFullPath(root);
        Directory.CreateDirectory(Root);
    }

    public string Root { get; }
}
