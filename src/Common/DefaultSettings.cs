/*
 * Holds named integer lengths of time as compile-time constants. Because they are const, each
 * value is copied into the code that uses it when that code is built, so changing a value means
 * rebuilding its users.
 */
namespace CurseOfTheCrescentIsleDX.Common
{
    /// <summary>
    /// Named lengths of time, in milliseconds.
    /// </summary>
    public static class DefaultSettings
    {
        public const int THIRTY_MILLISECONDS = 30;
        public const int FIFTY_MILLISECONDS = 50;
        public const int SIXTY_FOUR = 64;
        public const int ONE_HUNDRED = 100;
        public const int HUNDRED_TWENTY_EIGHT_MILLISECONDS = 128;
        public const int TWO_HUNDRED = 200;
        public const int TWO_HUNDRED_MILLISECONDS = 200;
        public const int TWO_HUNDRED_FIFTY_MILLISECONDS = 250;
        public const int THREE_HUNDRED = 300;
        public const int FOUR_HUNDRED = 400;
        public const int FIVE_HUNDRED = 500;
        public const int SIX_HUNDRED = 600;
        public const int SEVEN_HUNDRED = 700;
        public const int EIGHT_HUNDRED = 800;
        public const int NINE_HUNDRED = 900;
        /// <summary>
        /// From here on the names count whole seconds, but the values are still milliseconds:
        /// FOUR_SECOND_LENGTH is 4 × 1000 = 4000.
        /// </summary>
        public const int ONE_SECOND_LENGTH = 1000;
        public const int FOUR_SECOND_LENGTH = 4000;
        public const int FIVE_SECOND_LENGTH = 5000;
        public const int SIX_SECOND_LENGTH = 6000;
        public const int SEVEN_SECOND_LENGTH = 7000;
        public const int EIGHT_SECOND_LENGTH = 8000;
        public const int NINE_SECOND_LENGTH = 9000;
        public const int TEN_SECOND_LENGTH = 10000;
    }
}
