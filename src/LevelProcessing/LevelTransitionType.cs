/*
 * Names three level transition styles, implicitly numbered 0, 1 and 2.
 */
namespace CurseOfTheCrescentIsleDX.LevelProcessing
{
	public enum LevelTransitionType
	{
		FadeToBlackTileShrink, FadeToBlackTileScaleSmall, GoBlackOneTileAtATime
	}
}
