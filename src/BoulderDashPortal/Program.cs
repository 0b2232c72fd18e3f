/*
 * Entry point that creates the game, runs it, and disposes it when it returns.
 */
namespace BoulderDashPortal
{
	static class Program
	{
		static void Main(string[] args)
		{
			using (Main game = new Main ())
				game.Run ();
		}
	}
}
