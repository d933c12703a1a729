namespace Garvora.Core.Resources;

/// <summary>A new resource budget took effect.</summary>
public sealed class ResourceProfileChangedEventArgs(ResourceBudget current) : EventArgs
{
    public ResourceBudget Current { get; } = current;
}
