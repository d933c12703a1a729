namespace DravaTra.Display;

public sealed record PosMonitor
{
}
