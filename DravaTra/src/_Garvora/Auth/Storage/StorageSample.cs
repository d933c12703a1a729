namespace Garvora.Auth.Storage;

/// <summary>One measure of the disk: when (Unix ms), the register's data size and the free space, in bytes.</summary>
public sealed record StorageSample(long AtMs, long UsageBytes, long FreeBytes);
