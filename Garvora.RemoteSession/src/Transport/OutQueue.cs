namespace Garvora.RemoteSession.Transport;

using System.Collections.Generic;
using Garvora.RemoteSession.Contract;

/// <summary>
/// Outbound queue with priority and rate limiting (transport 4.3-4.5). Two
/// classes per client: a control queue with 30 msg/s, a frame queue with
/// 20 frames/s, both token buckets with a burst of 2 seconds.
///
/// An item leaves the queue only after its send has succeeded (4.3). Hence
/// <see cref="Peek"/> is non-destructive - it only evaluates the token buckets
/// - and the caller takes the item off via <see cref="Commit"/> once the
/// client's send call has returned. A failed send leaves the item at the head
/// and it is tried again on the next pass.
/// </summary>
public sealed class OutQueue
{
    private readonly double _streamBurst;
    private readonly double _controlBurst;
    private readonly double _streamPerSec;
    private readonly double _controlPerSec;
    private readonly object _lock = new();

    private readonly LinkedList<Item> _control = new();
    private readonly LinkedList<Item> _stream = new();
    private int _streamBytes;
    private double _streamTokens;
    private double _controlTokens;
    private long _tokensAt = -1;
    private bool _init;

    /// <summary>
    /// Each default burst equals two seconds at its rate: 40 = 2 × 20, 60 = 2 × 30.
    /// </summary>
    public OutQueue(
        double streamPerSec = 20,
        double streamBurst = 40,
        double controlPerSec = 30,
        double controlBurst = 60)
    {
        _streamBurst = streamBurst;
        _controlBurst = controlBurst;
        _streamPerSec = streamPerSec;
        _controlPerSec = controlPerSec;
    }

    /// <summary>Queues a message; priority messages go into the control queue (4.2).</summary>
    /// <param name="now">Enqueue time in ms.</param>
    public void Push(string text, int epoch, bool priority, long now)
    {
        // The byte size is measured once at push and used for every later backlog adjustment.
        var item = new Item(text, epoch, J.Utf8Bytes(text), now);
        lock (_lock)
        {
            if (priority) _control.AddLast(item);
            else { _stream.AddLast(item); _streamBytes += item.Bytes; }
        }
    }

    /// <summary>Stream bytes pending; control messages are not counted (4.5).</summary>
    public int BacklogBytes() { lock (_lock) return _streamBytes; }

    /// <summary>Age of the oldest unsent stream message against <paramref name="now"/>; 0 when empty (4.5/4.6).</summary>
    public long BacklogAgeMs(long now)
    {
        lock (_lock)
        {
            var n = _stream.First;
            // The result is clamped at 0 so an earlier `now` never gives a negative age.
            return n == null ? 0 : Math.Max(0, now - n.Value.At);
        }
    }

    /// <summary>Drops queued frames of stale epochs (4.6.3).</summary>
    public void DropBefore(int epoch)
    {
        lock (_lock)
        {
            for (var n = _stream.First; n != null;)
            {
                var next = n.Next;
                // _streamBytes goes down by each removed item so BacklogBytes stays accurate.
                if (n.Value.Epoch < epoch) { _streamBytes -= n.Value.Bytes; _stream.Remove(n); }
                n = next;
            }
        }
    }

    /// <summary>Empties both queues without touching connection state (4.6.4).</summary>
    public void Clear()
    {
        lock (_lock) { _control.Clear(); _stream.Clear(); _streamBytes = 0; }
    }

    public bool IsEmpty { get { lock (_lock) return _control.Count == 0 && _stream.Count == 0; } }

    /// <summary>
    /// Non-destructive query of what the next send would be and whether tokens
    /// permit it: control has priority, then the oldest frame (4.5). Tokens are
    /// refilled on each call (4.4).
    /// </summary>
    public (string Text, bool Control)? Peek(long now)
    {
        lock (_lock)
        {
            Refill(now);
            var c = _control.First;
            // Control goes first. A waiting control item without tokens does not block a stream
            // item that has tokens.
            if (c != null && _controlTokens >= 1) return (c.Value.Text, true);
            var s = _stream.First;
            if (s != null && _streamTokens >= 1) return (s.Value.Text, false);
            return null;
        }
    }

    /// <summary>
    /// Removes the head item after a confirmed send and charges the tokens of
    /// its class (4.3). The head is removed only if it is still the very string
    /// that was sent - the epoch reset may clear the queues concurrently (4.6.4);
    /// the send is charged either way.
    /// </summary>
    public void Commit(string text, bool control)
    {
        lock (_lock)
        {
            if (control)
            {
                var c = _control.First;
                // The check is by reference: only the instance Peek returned is removed. After a
                // Clear or DropBefore the head is a different item and stays.
                if (c != null && ReferenceEquals(c.Value.Text, text)) _control.RemoveFirst();
                // The charge applies even when nothing was removed. Tokens may fall below 1, and
                // Peek then holds that class until a refill.
                _controlTokens -= 1;
                return;
            }
            var s = _stream.First;
            if (s != null && ReferenceEquals(s.Value.Text, text))
            {
                _stream.RemoveFirst();
                _streamBytes -= s.Value.Bytes;
            }
            _streamTokens -= 1;
        }
    }

    private void Refill(long now)
    {
        // The buckets start full (burst) only on the first refill, so a new queue may send a full
        // burst at once.
        if (!_init) { _init = true; _streamTokens = _streamBurst; _controlTokens = _controlBurst; }
        // The first call only records the time. No time has passed yet, so nothing is added.
        if (_tokensAt < 0) { _tokensAt = now; return; }
        // A clock going backwards adds nothing. Example: 500 ms adds 10 stream and 15 control
        // tokens, capped at 40 and 60.
        var sec = Math.Max(0, now - _tokensAt) / 1000.0;
        _tokensAt = now;
        _streamTokens = Math.Min(_streamBurst, _streamTokens + sec * _streamPerSec);
        _controlTokens = Math.Min(_controlBurst, _controlTokens + sec * _controlPerSec);
    }

    private sealed record Item(string Text, int Epoch, int Bytes, long At);
}
