using CurseOfTheCrescentIsleDX.LevelProcessing;
using Microsoft.Xna.Framework;

namespace CurseOfTheCrescentIsleDX.Gameplay.Effects
{
    /// <summary>
    /// Where a warp leads: a stage and a tile in it (zero for the stage's own start tile).
    /// </summary>
    public class WarpLocation
    {
        public WarpLocation(LevelNameEnum levelName, Vector2 tileposition)
        {
            LevelName = levelName;
            Tileposition = tileposition;
        }

        public LevelNameEnum LevelName { get; set; }
        public Vector2 Tileposition { get; set; }
    }
}
