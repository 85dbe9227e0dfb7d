using System;

/// <summary>
/// The start: Unity loads the loader scene and ticks the loop; here that is done on the engine
/// stand-in until the game has booted to its main menu.
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		bool booted = GameHost.Boot(Console.WriteLine);
		return booted ? 0 : 1;
	}
}
