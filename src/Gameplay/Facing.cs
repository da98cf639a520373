/*
 * Four directions numbered clockwise from up at 0, plus none at -1.
 */
namespace CurseOfTheCrescentIsleDX.Gameplay
{
    public enum Facing { none = -1, up = 0, right = 1, down = 2, left = 3 }
}
