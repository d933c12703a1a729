namespace Garvora.RemoteSession.Contract;

/// <summary>Box — a rect with a half-open hit test.</summary>
public readonly record struct Box(int X, int Y, int W, int H)
{
	/// <summary>
	/// Right and bottom edges excluded: X=10, W=5 hits [10, 15); W&lt;=0 hits nothing.
	/// </summary>
	public bool Contains(double px, double py) => px >= X && px < X + W && py >= Y && py < Y + H;
}
