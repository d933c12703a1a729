namespace Garvora.Core.ScreenLock;

/// <summary>The global keyboard hook of the workstation lock: not installed, installed, or failed to install.</summary>
public enum ScreenHookState { None, Installed, Failed }
