/*
 * Pure decision functions for a remote session, with no shared state: every input is passed in.
 * They order state versions by (epoch, seq), accept a client ACK as proof that a snapshot was
 * applied, and gate host input. They also resolve native commands against a flat UI node list in
 * which each node's ancestors are the nearest earlier nodes of each lower depth.
 * NativeCommandVerdict chains the rest: validation, then HostInputGate, then op, scope and route
 * checks, then target resolution by tag or hit test, then deny markers on the target and its
 * ancestors.
 */
namespace Garvora.RemoteSession.Contract;

public static class Barriers
{
    /// <summary>
    /// Epoch dominates and seq only breaks ties. With prev (3,10): next (3,9) is stale, (3,10) is
    /// same, and (4,0) is newer whatever its seq.
    /// </summary>
    public static string StateOrder((int epoch, int seq)? prev, (int epoch, int seq) next)
    {
        if (prev is null)
        {
            return "newer";
        }

        var (pe, ps) = prev.Value;
        if (next.epoch != pe)
        {
            return next.epoch > pe ? "newer" : "stale";
        }

        if (next.seq == ps)
        {
            return "same";
        }

        return next.seq > ps ? "newer" : "stale";
    }

    /// <summary>
    /// A cursor comes back only when the ACK proves the client applied the whole snapshot. Example
    /// with SnapEndSeq 5 and SentSeq 8: LastSeq 6 is accepted, 4 is rejected as not past the
    /// snapshot, and 9 is rejected as beyond anything sent.
    /// </summary>
    public static AppliedCursor? AppliedCursorOf(MirrorCursor cur, int version, int epoch, AckBody b)
    {
        if (version < 2 || cur.Snap is null || cur.SnapEndSeq < 1 || cur.SentSeq < cur.SnapEndSeq)
        {
            return null;
        }

        if (epoch != cur.Epoch || b.Snap != cur.Snap || b.Err is not null)
        {
            return null;
        }

        if (b.LastSeq < cur.SnapEndSeq || b.LastSeq > cur.SentSeq)
        {
            return null;
        }

        return new AppliedCursor(epoch, b.Snap, b.LastSeq);
    }

    // Every separately reasoned input family passes EXACTLY the listed
    // predicate; null = allowed.
    public static Verdict? HostInputGate(HostGateState s, int cmdEpoch)
    {
        // Checks run in a fixed order, so the first failing state names the verdict. A paused
        // session reports "paused" even when its lease has also lapsed.
        var now = s.Now;
        if (s.Paused)
        {
            return new Verdict("paused", null, null);
        }

        if (s.LeaseUntil <= now)
        {
            return new Verdict("expired", "lease", null);
        }

        // A Deadline of 0 or less means no deadline.
        if (s.Deadline > 0 && s.Deadline <= now)
        {
            return new Verdict("expired", "deadline", null);
        }

        // Input stays in grace until the session has been active once and the grace window has
        // ended.
        if (!s.ActiveOnce || s.GraceUntil > now)
        {
            return new Verdict("grace", null, null);
        }

        if (cmdEpoch != s.Mirror.Epoch)
        {
            return new Verdict("stale_epoch", null, null);
        }

        var app = s.Applied;
        // Synced means the applied cursor matches the mirror's epoch and snapshot and has reached
        // at least the snapshot's end seq.
        var synced = app is not null && s.Mirror.Snap is not null && s.Mirror.SnapEndSeq >= 1
            && app.Epoch == s.Mirror.Epoch && app.Snap == s.Mirror.Snap && app.Seq >= s.Mirror.SnapEndSeq;

        if (!synced)
        {
            return new Verdict("unsynced", "syncing", null);
        }

        if (s.HoldUntil > now)
        {
            return new Verdict("client_input", null, null);
        }

        // The comparison is strict. With UnackedSince 1000, now 4000 still passes and now 4001 is
        // degraded.
        if (s.UnackedSince is { } un && now - un > 3000)
        {
            // inside the window but NOW past it: race guard "degraded"
            return new Verdict("unsynced", "degraded", null);
        }

        return null;
    }

    /// <summary>
    /// Walks backward from i, taking the nearest earlier node at each next lower depth, so the
    /// result runs parent first and root last. Example: depths [0,1,2,1,2] with i=4 gives [3,0]. A
    /// depth-0 node gets an empty list.
    /// </summary>
    public static List<int> UiAncestors(IReadOnlyList<UiNode> nodes, int i)
    {
        var outp = new List<int>();
        var want = nodes[i].Depth - 1;
        for (var j = i - 1; j >= 0 && want >= 0; j--)
        {
            if (nodes[j].Depth == want)
            {
                outp.Add(j);
                want--;
            }
        }

        return outp;
    }

    public static int UiHitTest(IReadOnlyList<UiNode> nodes, FramePoint pt)
    {
        // Scans from the end, so the last node in list order whose bounds contain the point wins.
        // Returns -1 when no node contains it.
        for (var i = nodes.Count - 1; i >= 0; i--)
        {
            if (nodes[i].Bounds.Contains(pt.X, pt.Y))
            {
                return i;
            }
        }

        return -1;
    }

    public static List<int> HitChain(IReadOnlyList<UiNode> nodes, FramePoint pt)
    {
        var hit = UiHitTest(nodes, pt);
        if (hit < 0)
        {
            return [];
        }

        // The chain is the hit node followed by its ancestors, innermost outward.
        return [hit, .. UiAncestors(nodes, hit)];
    }

    private static List<int> TagIndexes(IReadOnlyList<UiNode> nodes, string tag)
    {
        var outp = new List<int>();
        // Collects every index whose Id equals the tag exactly, in list order, so duplicate ids
        // all appear.
        for (var i = 0; i < nodes.Count; i++)
        {
            if (nodes[i].Id == tag)
            {
                outp.Add(i);
            }
        }

        return outp;
    }

    // NV03 order (cases are path-scoped). Returns the first non-null verdict.
    public static Verdict? NativeCommandVerdict(NativeHostView v, int cmdEpoch, System.Text.Json.JsonElement? cmd)
    {
        bool InFrame(FramePoint id)
        {
            // Upper edges are exclusive, so a point with X equal to W is outside the frame.
            return id.X < v.W && id.Y < v.H;
        }

        // Any validation failure collapses to a bare "invalid" verdict with no detail.
        if (RsValidate.Command(cmd, "") is not null)
        {
            return new Verdict("invalid", null, null);
        }

        var nc = NativeCmd.From(cmd!.Value);
        // NV03 common: the UA06 gate's full validated pass (states 1..8; ACK-
        // synced; applied-ACK burst hold; 3000 ms race guard) runs BEFORE op
        // support: a hostile one-op command on a paused/expired/grace/
        // unsynced/racing session is "paused"/"expired"/"grace"/"unsynced",
        // never "unsupported".
        var gate = HostInputGate(v.Gate, cmdEpoch);
        if (gate is not null)
        {
            return gate;
        }

        if (!Rs.NativeCommandOps.Contains(nc.Op))
        {
            return new Verdict("unsupported", "op", null);
        }

        // A key op whose key is in the read-safe list counts as "nav", and read scope admits only
        // "nav".
        var cls = nc.Op == "key" && Rs.In(Rs.ReadSafeKeys, nc.Key!) ? "nav" : Rs.CommandClass[nc.Op];
        if (v.Scope == "read" && cls != "nav")
        {
            return new Verdict("denied", "read_scope", null);
        }

        if (nc.Op == "nav" && nc.Dir == "back" && v.AtRoot)
        {
            return new Verdict("denied", "route", null);
        }

        if (cls != "nav" && System.Linq.Enumerable.Contains(v.DenyScreens, v.Screen))
        {
            return new Verdict("denied", "route", null);
        }

        var nodes = v.Nodes;
        var resolvedIdx = -1;
        switch (nc.Op)
        {
            case "tap":
            case "longPress":
            case "swipe":
            case "scrollBy":
                // For a swipe the end point must also lie in the frame. The other ops only check
                // Pt.
                var coords = nc.Op == "swipe" ? nc.To : null;
                // Each addressing mode the command uses must be listed in v.Addr.
                if ((nc.Pt is not null && !System.Linq.Enumerable.Contains(v.Addr, "pt")) || (nc.Tag is not null && !System.Linq.Enumerable.Contains(v.Addr, "tag")))
                {
                    return new Verdict("unsupported", "addr", null);
                }

                if ((nc.Pt is { } p0 && !InFrame(p0)) || (coords is { } c0 && !InFrame(c0)))
                {
                    return new Verdict("offscreen", null, null);
                }

                if (nc.Tag is not null)
                {
                    var idxs = TagIndexes(nodes, nc.Tag);
                    if (idxs.Count == 0)
                    {
                        return new Verdict("stale_node", "node_missing", null);
                    }

                    // With both tag and point, the first tagged node on the hit chain is chosen,
                    // so the point must land on that node or a descendant of it.
                    if (nc.Pt is { } p)
                    {
                        var chain = HitChain(nodes, p);
                        resolvedIdx = idxs.FirstOrDefault(chain.Contains, -1);
                        if (resolvedIdx < 0)
                        {
                            return new Verdict("occluded", null, null);
                        }
                    }
                    else
                    {
                        // A tag without a point must be unique and must overlap the frame with
                        // positive size.
                        if (idxs.Count > 1)
                        {
                            return new Verdict("unsupported", "addr", null);
                        }

                        resolvedIdx = idxs[0];
                        var b = nodes[resolvedIdx].Bounds;
                        // Example with a 100-wide frame: X=-20, W=30 reaches 10 and overlaps,
                        // while X=-30, W=30 ends at 0 and does not.
                        var isect = b.W > 0 && b.H > 0 && b.X + b.W > 0 && b.Y + b.H > 0 && b.X < v.W && b.Y < v.H;
                        if (!isect)
                        {
                            return new Verdict("offscreen", null, null);
                        }
                    }
                }
                else
                {
                    // A point that hits nothing, or a command with no address at all, leaves
                    // resolvedIdx at -1 and ends in a tagless "ok".
                    resolvedIdx = nc.Pt is { } p1 ? UiHitTest(nodes, p1) : -1;
                }

                break;
            case "text":
            case "key":
                var txt = nc.Op == "text";
                // Only text may name a tag target; key always goes to the focus.
                var target = txt ? nc.Tag : null;
                if (target is not null && !System.Linq.Enumerable.Contains(v.Addr, "tag"))
                {
                    return new Verdict("unsupported", "addr", null);
                }

                var eff = target ?? v.Focus;
                if (eff is null)
                {
                    // A key with no focus falls through to a tagless "ok"; text needs a focus.
                    if (txt)
                    {
                        return new Verdict("no_focus", null, null);
                    }
                }
                else
                {
                    var idxs = TagIndexes(nodes, eff);
                    if (idxs.Count == 0)
                    {
                        // A missing explicit target is a stale node, while a missing focus node is
                        // reported as no focus.
                        return target is not null ? new Verdict("stale_node", "node_missing", null) : new Verdict("no_focus", null, null);
                    }

                    // A duplicated focus id is tolerated and its first match is used.
                    if (idxs.Count > 1 && target is not null)
                    {
                        return new Verdict("unsupported", "addr", null);
                    }

                    resolvedIdx = idxs[0];
                    if (txt && nodes[resolvedIdx].Private)
                    {
                        return new Verdict("denied", "account", eff);
                    }
                }

                break;
            default:
                break;
        }

        // A deny marker on the resolved node or on any ancestor denies the command, and the
        // verdict names the resolved node's tag.
        if (resolvedIdx >= 0)
        {
            var deny = (int i) => nodes[i].Deny;
            var resolvedTag = nodes[resolvedIdx].Id;
            if (deny(resolvedIdx))
            {
                return new Verdict("denied", "marker", resolvedTag);
            }

            foreach (var a in UiAncestors(nodes, resolvedIdx))
            {
                if (deny(a))
                {
                    return new Verdict("denied", "marker", resolvedTag);
                }
            }

            return new Verdict("ok", null, resolvedTag);
        }

        return new Verdict("ok", null, null);
    }
}
