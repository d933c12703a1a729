using System.Globalization;
using DravaTra.Autonomy;
using Garvora.Core.Support;

namespace DravaTra.Offline;

/// <summary>
/// The offline outlook under the readiness card: how the bundle renews (automatically, after a
/// sign-in, or failing), whether the disk runs short, and how the waiting queue drains.
/// </summary>
public static class OfflineOutlook
{
    /// <summary>Days of disk left below which the outlook warns.</summary>
    public const double LowDiskDays = 14;

    /// <param name="date">Formats a Unix-ms moment as a date.</param>
    /// <param name="stamp">Formats a Unix-ms moment as date and time.</param>
    public static IEnumerable<AutonomyLine> Lines(BundleFacts? facts, RenewerState renewer, bool sessionLive, long nowMs,
        StorageOutlook? drive, DrainView? queue, PosText text, Func<long, string> date, Func<long, string> stamp)
    {
        string F(string key, string en, params (string K, object V)[] a) =>
            a.Aggregate(text[key, en], (s, p) => s.Replace("{" + p.K + "}", Convert.ToString(p.V, CultureInfo.CurrentCulture), StringComparison.Ordinal));

        if (facts is { Renewable: true })
        {
            var deadlineMs = (facts.BundleSyncUntil ?? facts.BundleExp ?? nowMs / 1000) * 1000;
            if (renewer is { Last: RenewOutcome.Other, LastError: { } error })
                yield return new(F("WinAutonomyRenewFailed", "Offline data did not renew: {error}", ("error", error)), AutonomyTone.Warning);
            else if (!sessionLive)
                yield return new(F("WinAutonomyRenewSignIn", "Sign in before {date} to renew offline data", ("date", date(deadlineMs))),
                    deadlineMs - nowMs < BundleRenewer.Day ? AutonomyTone.Error : AutonomyTone.Warning);
            else
                yield return new(F("WinAutonomyRenewAuto", "Offline data renews by itself; next check {time}",
                    ("time", stamp(Math.Max(nowMs, renewer.NextAtMs ?? nowMs)))), AutonomyTone.Success);
        }
        if (drive is { } d && (d.Short || d.DaysLeft < LowDiskDays))
            yield return new(F("WinAutonomyStorageLowDays", "Disk space runs out in {n} days", ("n", (long)Math.Ceiling(Math.Max(0, d.DaysLeft ?? 0)))),
                d.Short ? AutonomyTone.Error : AutonomyTone.Warning);
        if (queue is { Waiting: > 0 } q)
        {
            if (q.Stalled || q.PerMinute is null || q.EmptyInMs is null)
                yield return new(F("WinAutonomyDrainWaiting", "{n} operations wait to be sent", ("n", q.Waiting)),
                    q.Stalled ? AutonomyTone.Warning : AutonomyTone.Success);
            else
                yield return new(F("WinAutonomyDrain", "Sending {done}/min, {total} left, done by {time}",
                    ("done", Math.Round(q.PerMinute.Value, 1)), ("total", q.Waiting), ("time", stamp(nowMs + q.EmptyInMs.Value))), AutonomyTone.Success);
        }
    }
}
