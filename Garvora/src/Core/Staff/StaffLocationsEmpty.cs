namespace Garvora.Core.Staff;

/// <summary>Why a person's location list is empty: it is not, the list failed to load, the locations failed, or there are none.</summary>
public enum StaffLocationsEmpty
{
    None,
    Failed,
    ListFailed,
    NoLocations,
}
