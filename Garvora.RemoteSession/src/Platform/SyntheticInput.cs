/*
 * Counts nested replay scopes: each Enter raises the depth, and its handle lowers it once on first
 * dispose, so IsActive stays true until the outermost scope ends.
 */
using System;

namespace Garvora.RemoteSession.Platform;

/// <summary>合成输入标记：回放合成输入期间置位，可嵌套进入。</summary>
public sealed class SyntheticInput
{
    int _depth;
    /// <summary>回放期间为 true。</summary>
    public bool IsActive => _depth > 0;

    public IDisposable Enter()
    {
        _depth++;
        return new Exit(this);
    }

    sealed class Exit : IDisposable
    {
        SyntheticInput? _owner;
        bool _done;
        public Exit(SyntheticInput owner) => _owner = owner;

        public void Dispose()
        {
            if (_done) return;
            _done = true;
            _owner!._depth--;
        }
    }
}
