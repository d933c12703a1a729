namespace DravaTra.Taking.LineStaff;

/// <summary>Who a line names: the seller who sold it, or the provider (master) who performs the service.</summary>
public enum LineStaffRole
{
    Performer,
    Provider,
}
