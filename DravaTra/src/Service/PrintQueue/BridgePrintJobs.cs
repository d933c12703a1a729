namespace DravaTra.Service.PrintQueue;

/// <summary>Rules of the waiting bridge jobs: how long one waits and when it counts as stuck.</summary>
public static class BridgePrintJobs
{
    /// <summary>A job waiting this many minutes or more is stuck and may be cancelled.</summary>
    public const int StuckMinutes = 3;

    /// <summary>Whole minutes the job has waited (never below zero, also with a clock ahead of ours).</summary>
    public static int WaitedMinutes(BridgePrintJob job, DateTimeOffset now) =>
        Math.Max(0, (int)Math.Floor((now - job.QueuedAt).TotalMinutes));

    public static bool IsStuck(BridgePrintJob job, DateTimeOffset now) => WaitedMinutes(job, now) >= StuckMinutes;
}
