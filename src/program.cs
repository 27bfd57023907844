namespace Snakes
{
#if WINDOWS || XBOX
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            using (SnakesGame game = new SnakesGame())
            {
                game.Run();
            }
        }
    }
#endif
}
