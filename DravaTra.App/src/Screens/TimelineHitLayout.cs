using System;
using System.Collections.Generic;
using System.Linq;

namespace DravaTra.App.Screens;

/// <summary>
/// The arithmetic of the timeline's hit zones, kept free of any visual so it can be
/// exercised on its own: how tall a lane is, whether a gesture was a tap, and which
/// span of its lane each bar answers to.
/// </summary>
public static class TimelineHitLayout
{
    /// <summary>
    /// The smallest span a bar can claim, and the smallest height a lane gets.
    /// </summary>
    public const double Floor = 44d;

    /// <summary>
    /// The spacing added to a lane's height.
    /// </summary>
    public const double Gap = 4d;

    /// <summary>
    /// The distance, in either axis, under which a press and its release are still one tap.
    /// </summary>
    public const double TapSlop = 12d;

    /// <summary>
    /// A bar's position and width within its lane.
    /// </summary>
    public readonly record struct BarBox(double Left, double Width)
    {
        public double Right => Left + Width;
    }

    /// <summary>
    /// One bar's clickable span within its lane.
    /// </summary>
    /// <param name="Cramped">Whether the bar shares its lane's reach with the neighbours
    /// of its cluster.</param>
    /// <param name="Cluster">The cluster's index, or <c>-1</c> when the bar is not part of one.</param>
    /// <param name="ClusterLeft">Where the cluster's span starts, or the span's own left
    /// edge when the bar is not part of one.</param>
    /// <param name="ClusterWidth">How wide the cluster's span is, or the span's own width
    /// when the bar is not part of one.</param>
    public readonly record struct HitSpan(
        double Left,
        double Width,
        bool Cramped,
        int Cluster,
        double ClusterLeft,
        double ClusterWidth)
    {
        public double Right => Left + Width;
    }

    /// <param name="target">The wanted height; a missing or NaN value falls back to
    /// <see cref="Floor"/>.</param>
    public static double LaneHeight(double? target) =>
        Math.Max(Floor, target is { } t && !double.IsNaN(t) ? t : Floor) + Gap;

    /// <summary>
    /// Whether a press and its release stayed within <see cref="TapSlop"/> of one another.
    /// </summary>
    public static bool IsTap(double dx, double dy) =>
        Math.Abs(dx) <= TapSlop && Math.Abs(dy) <= TapSlop;

    /// <summary>
    /// Each bar's span for its lane; <paramref name="bars"/> may come in any order. A bar
    /// with room keeps a span at least <paramref name="floor"/> wide, centred on itself and
    /// kept within the midpoints to its neighbours. A bar without that room is cramped: it
    /// takes the reach between those midpoints and shares a cluster with its neighbours.
    /// </summary>
    /// <returns>
    /// One span per bar, at the bar's own index in <paramref name="bars"/>.
    /// </returns>
    public static IReadOnlyList<HitSpan> Layout(
        IReadOnlyList<BarBox> bars,
        double laneWidth,
        double floor = Floor)
    {
        // An empty list returns an empty result without reading laneWidth or floor.
        int n = bars.Count;
        var result = new HitSpan[n];
        if (n == 0)
            return result;

        // Bars by position, left to right; ties go by the right edge.
        var byPos = Enumerable.Range(0, n)
            .OrderBy(i => bars[i].Left)
            .ThenBy(i => bars[i].Right)
            .ToArray();

        // own, reach and inflated are indexed by sorted position; only the final loop maps back to
        // input order through byPos.
        var own = new double[n];
        var reach = new double[n];
        var inflated = new (double Left, double Right, bool Cramped)[n];

        for (int pos = 0; pos < n; pos++)
        {
            var b = bars[byPos[pos]];
            // The left bound is the midpoint to the previous bar (0 for the first), but never
            // right of the bar's own left edge, so overlapping bars still cover themselves; reach
            // mirrors this on the right, and the last bar reaches the lane's width.
            own[pos] = Math.Min(pos > 0 ? Mid(bars[byPos[pos - 1]].Right, b.Left) : 0, b.Left);
            reach[pos] = Math.Max(
                pos < n - 1 ? Mid(b.Right, bars[byPos[pos + 1]].Left) : Math.Max(laneWidth, b.Right),
                b.Right);

            // Example: a first bar at 100, width 10, with the next at 130: own 0, reach 120, w 44;
            // the centred left 83 clamps to 76, giving 76 to 120.
            double w = Math.Max(b.Width, floor);
            if (reach[pos] - own[pos] < w)
            {
                inflated[pos] = (own[pos], reach[pos], true);
            }
            else
            {
                // The Max keeps the lower bound no greater than the upper, which Math.Clamp
                // requires.
                double left = Math.Clamp(
                    b.Left + b.Width / 2 - w / 2, own[pos], Math.Max(own[pos], reach[pos] - w));
                inflated[pos] = (left, left + w, false);
            }
        }

        // A run of cramped spans grows, one neighbour at a time, until its combined reach
        // clears the floor or covers the whole lane; every bar in it then belongs to one
        // cluster.
        var shares = new int[n];
        Array.Fill(shares, -1);
        var clusters = new List<(int First, int Last)>();
        for (int pos = 0; pos < n; pos++)
        {
            if (!inflated[pos].Cramped || shares[pos] >= 0)
                continue;
            int first = pos;
            int last = pos;
            while (last < n - 1 && inflated[last + 1].Cramped)
                last++;
            // Each pass moves one end outward, so the loop ends once the run spans every bar, even
            // if the floor is still not met.
            while (reach[last] - own[first] < floor && (first > 0 || last < n - 1))
            {
                // Extend toward the side whose neighbour has the narrower reach.
                bool left = first > 0 && (last >= n - 1
                    || reach[first - 1] - own[first - 1] <= reach[last + 1] - own[last + 1]);
                // On a tie the run grows left; at either end of the lane it can only grow the
                // other way.
                if (left)
                    first--;
                else
                    last++;
            }
            int cluster;
            // Runs are found left to right, so only the latest cluster can be reached by a run
            // growing leftward.
            if (clusters.Count > 0 && first <= clusters[^1].Last)
            {
                // A run that grew back into the previous cluster joins it.
                cluster = clusters.Count - 1;
                first = clusters[cluster].First;
                clusters[cluster] = (first, last);
            }
            else
            {
                cluster = clusters.Count;
                clusters.Add((first, last));
            }
            // Bars pulled in that were not cramped join the cluster too, and then report their
            // midpoint reach instead of their widened span.
            for (int j = first; j <= last; j++)
                shares[j] = cluster;
            pos = last;
        }

        for (int pos = 0; pos < n; pos++)
        {
            var (left, right, _) = inflated[pos];
            if (shares[pos] < 0)
            {
                // A bar outside any cluster keeps its own span.
                result[byPos[pos]] = new HitSpan(left, right - left, false, -1, left, right - left);
            }
            else
            {
                // Within a cluster every span runs midpoint to midpoint, so neighbouring spans
                // touch without overlapping.
                var (first, last) = clusters[shares[pos]];
                result[byPos[pos]] = new HitSpan(
                    own[pos], reach[pos] - own[pos], true, shares[pos],
                    own[first], reach[last] - own[first]);
            }
        }
        return result;
    }

    private static double Mid(double a, double b) => (a + b) / 2;
}
