/*
 * Four player choices, numbered 0 to 3, including the combined king-and-queen pairing.
 */
namespace CurseOfTheCrescentIsleDX.Common
{
    public enum PlayerSelection
    {
        King = 0,
        Queen = 1,
        KingAndQueen = 2,
        Princess = 3
    }
}
