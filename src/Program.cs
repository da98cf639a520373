/*
 * Runs Game1 on an STA thread and disposes it once Run returns.
 */
using System;

namespace CurseOfTheCrescentIsleDX
{
    public static class Program
    {
        [STAThread]
        static void Main()
        {
            using (Game1 game = new Game1())
                game.Run();
        }
    }
}
