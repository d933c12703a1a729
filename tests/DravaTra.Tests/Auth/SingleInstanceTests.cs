/*
 * Checks the single-instance handoff. The first Acquire for an app name becomes primary, and once
 * Listen is set it receives the argument array that a later copy passes to Forward. A copy with no
 * primary to reach gets false back.
 */
using Garvora.Auth.Social;

namespace DravaTra.Tests.Auth;

public sealed class SingleInstanceTests
{
    [Fact]
    public async Task A_second_copy_forwards_its_arguments_to_the_first()
    {
        // A random eight-character suffix gives each run its own app name, so this run does not
        // meet a copy left by another test or run.
        var app = "test-" + Guid.NewGuid().ToString("N")[..8];
        using var first = SingleInstance.Acquire(app);
        var got = new TaskCompletionSource<string[]>();
        first.Listen(args => got.TrySetResult(args));

        using var second = SingleInstance.Acquire(app);
        Assert.True(first.IsPrimary);
        Assert.False(second.IsPrimary);
        Assert.True(second.Forward(["dravatra://auth/callback?code=abc", "--minimized"], 5000));
        Assert.Equal(["dravatra://auth/callback?code=abc", "--minimized"], await got.Task.WaitAsync(TimeSpan.FromSeconds(5)));
    }

    [Fact]
    public void Forward_without_a_running_copy_fails_so_the_copy_opens_its_own_window()
    {
        using var lone = SingleInstance.Acquire("test-" + Guid.NewGuid().ToString("N")[..8]);
        Assert.False(lone.Forward(["x"], 300));
    }
}
