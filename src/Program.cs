/*
 * Runs the model viewer: passes the command-line arguments to Game1, then disposes it once its
 * loop ends.
 */
#region Using Statements
#endregion

namespace Model3D
{
    /// <summary>
    /// The main class.
    /// </summary>
    static class Program
    {
        private static void Main(string[] args)
        {
            using (Game1 game = new Game1(args))
            {
                // Blocks until the game exits, including the exit Game1 queues for missing or
                // unknown arguments.
                game.Run();
            }
        }
    }
}
