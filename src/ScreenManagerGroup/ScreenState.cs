/*
 * Names four screen states; TransitionOn is 0 and Hidden is 3.
 */
namespace CurseOfTheCrescentIsleDX.ScreenManagerGroup
{
	public enum ScreenState
	{
		TransitionOn, Active, TransitionOff, Hidden
	}
}
