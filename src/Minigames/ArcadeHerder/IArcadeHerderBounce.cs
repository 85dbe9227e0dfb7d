namespace Minigames.ArcadeHerder
{
	/// <summary>
	/// Marks what the herder ball bounces off (walls, edges, bouncy colliders, other balls).
	/// </summary>
	public interface IArcadeHerderBounce
	{
	}
}
