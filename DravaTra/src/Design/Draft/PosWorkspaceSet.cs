using DravaTra.Catalog;

namespace DravaTra.Design.Draft;

/// <summary>A location's workspaces and their routing: the default one, one per device, one per form factor.</summary>
public sealed record PosWorkspaceSet(IReadOnlyList<PosWorkspace> Workspaces, string? DefaultId,
    IReadOnlyDictionary<string, string> ByDevice, IReadOnlyDictionary<string, string> ByForm)
{
    public PosWorkspace? Find(string? id) => id is null ? null : Workspaces.FirstOrDefault(w => w.Id == id);
}
