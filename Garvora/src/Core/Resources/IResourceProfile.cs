namespace Garvora.Core.Resources;

/// <summary>The live resource budget of the process; <see cref="Changed"/> is raised with each new one.</summary>
public interface IResourceProfile
{
    ResourceBudget Current { get; }
    event EventHandler<ResourceProfileChangedEventArgs>? Changed;
}
