using DravaTra.Service.Arrange;

namespace Garvora.Orders.Hall;

/// <summary>Publishes a location's queued category-order edits and drops them from the register once the settings hold them.</summary>
public sealed class PosCategoryOrderSync(PosCategoryOrderWriter writer, PosCategoryOrderLocal local)
{
    /// <summary>
    /// Sends the location's queued edits to the settings file at <paramref name="path"/>; edits queued while the write
    /// runs stay for the next flush. Nothing queued is <see cref="CategoryOrderSaveKind.Unchanged"/>.
    /// </summary>
    public async Task<CategoryOrderSave> FlushAsync(string path, string locationId, CancellationToken ct)
    {
        var edits = local.Edits(locationId);
        if (edits.Count == 0) return new CategoryOrderSave(CategoryOrderSaveKind.Unchanged, null, null);
        var save = await writer.WriteAsync(path, locationId, edits, ct).ConfigureAwait(false);
        if (save.Done) local.Drop(locationId, edits.Count);
        return save;
    }
}
