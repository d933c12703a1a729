using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Garvora.RemoteSession.Coordinator;

public sealed partial class RemoteCoordinator
{
	/// <summary>Attempts of one idempotent call; a non-idempotent call is sent once.</summary>
	public const int MaxAttempts = 3;

	/// <summary>
	/// One coordinator call. An idempotent call is retried on a transport failure, a 5xx or a 429,
	/// after the server's retry delay when it gives one, else 500 ms, then 1 s. The last failure
	/// is thrown as <see cref="RemoteHttpException"/>.
	/// </summary>
	private async Task<JsonElement?> CallAsync(HttpMethod method, string path, JsonObject? body, bool idempotent, CancellationToken ct)
	{
		for (var attempt = 1; ; attempt++)
		{
			try
			{
				return await OnceAsync(method, path, body, ct).ConfigureAwait(false);
			}
			catch (RemoteHttpException e) when (idempotent && attempt < MaxAttempts
				&& (e.Status == 0 || e.Status == 429 || e.Status >= 500))
			{
				var wait = e.RetryAfterSec is { } s ? TimeSpan.FromSeconds(Math.Clamp(s, 0, 30))
					: TimeSpan.FromMilliseconds(500 << (attempt - 1));
				await _delay(wait, ct).ConfigureAwait(false);
			}
		}
	}
}
