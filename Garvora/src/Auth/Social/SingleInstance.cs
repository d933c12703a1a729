using System.IO.Pipes;
using System.Text.Json;

namespace Garvora.Auth.Social;

/// <summary>
/// One running copy per user and app. The first copy holds a lock file and listens on a named pipe;
/// a later copy forwards its arguments (a social sign-in callback, a switch) there and exits.
/// </summary>
public sealed class SingleInstance : IDisposable
{
    private readonly FileStream? _lock;
    private readonly string _pipe;
    private readonly CancellationTokenSource _stop = new();

    private SingleInstance(FileStream? lockFile, string pipe)
    {
        _lock = lockFile;
        _pipe = pipe;
    }

    /// <summary>True for the copy that holds the lock.</summary>
    public bool IsPrimary => _lock is not null;

    public static SingleInstance Acquire(string app)
    {
        var user = Environment.UserName;
        var path = Path.Combine(Path.GetTempPath(), $"garvora-{app}-{user}.lock");
        var pipe = $"garvora-{app}-{user}";
        try
        {
            return new SingleInstance(new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None, 1, FileOptions.DeleteOnClose), pipe);
        }
        catch (IOException) { return new SingleInstance(null, pipe); }
    }

    /// <summary>Sends the arguments to the primary copy; false when it did not take them in time.</summary>
    public bool Forward(string[] args, int timeoutMs)
    {
        try
        {
            using var client = new NamedPipeClientStream(".", _pipe, PipeDirection.InOut);
            client.Connect(timeoutMs);
            using var writer = new StreamWriter(client, leaveOpen: true) { AutoFlush = true };
            using var reader = new StreamReader(client, leaveOpen: true);
            writer.WriteLine(JsonSerializer.Serialize(args));
            var ack = reader.ReadLineAsync();
            return ack.Wait(timeoutMs) && ack.Result == "ok";
        }
        catch (Exception ex) when (ex is IOException or TimeoutException or UnauthorizedAccessException) { return false; }
    }

    /// <summary>On the primary copy: hands each forwarded argument list to <paramref name="onArgs"/>.</summary>
    public void Listen(Action<string[]> onArgs)
    {
        if (!IsPrimary) return;
        _ = Task.Run(async () =>
        {
            while (!_stop.IsCancellationRequested)
            {
                try
                {
                    await using var server = new NamedPipeServerStream(_pipe, PipeDirection.InOut, 1,
                        PipeTransmissionMode.Byte, PipeOptions.Asynchronous | PipeOptions.CurrentUserOnly);
                    await server.WaitForConnectionAsync(_stop.Token).ConfigureAwait(false);
                    using var reader = new StreamReader(server, leaveOpen: true);
                    await using var writer = new StreamWriter(server, leaveOpen: true) { AutoFlush = true };
                    var line = await reader.ReadLineAsync(_stop.Token).ConfigureAwait(false);
                    var args = line is null ? null : JsonSerializer.Deserialize<string[]>(line);
                    await writer.WriteLineAsync(args is null ? "bad" : "ok").ConfigureAwait(false);
                    if (args is not null) onArgs(args);
                }
                catch (OperationCanceledException) { return; }
                catch (Exception ex) when (ex is IOException or JsonException) { }
            }
        });
    }

    public void Dispose()
    {
        _stop.Cancel();
        _lock?.Dispose();
    }
}
