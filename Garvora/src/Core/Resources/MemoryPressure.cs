namespace Garvora.Core.Resources;

/// <summary>How short the machine is of memory: plenty, getting short, or so short that caches must shrink at once.</summary>
public enum MemoryPressure { Normal, Elevated, Critical }
