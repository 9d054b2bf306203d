/*
 * Runs Game1 with PhoneInput added as a component, disposing the game once its loop returns.
 */
using System;

namespace Block_Smasher
{
    static class Program
    {
        static void Main(string[] args)
        {
            using (var game = new Game1())
            {
                game.Components.Add(new PhoneInput(game));
                game.Run();
            }
        }
    }
}
