namespace DravaTra.App.Session;

/// <summary>How the loader got over the exit transaction; the side panel draws Retry and exit only at the case where retry makes sense.</summary>
public enum BridgeInstallChannel {
	/// <summary>Downloading from a CDN answered with a malformed response (unexpected body or connection break).</summary>
	WindowsCdn,
	/// <summary>Installing from the Microsoft Store returned an error or timed out.</summary>
	WindowsStore,
	/// <summary>Loading or starting on Linux terminal failed.</summary>
	Linux,
}
