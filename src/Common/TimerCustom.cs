namespace CurseOfTheCrescentIsleDX.Common
{
    /// <summary>
    /// Counts milliseconds up to a maximum. Done once the count reaches it, until Reset.
    /// </summary>
    public class TimerCustom
    {
        private ushort maxMilliseconds;
        private ushort currentMilliseconds;

        public TimerCustom(int milliseconds)
        {
            maxMilliseconds = (ushort)milliseconds;
        }

        public void Update(int milliseconds)
        {
            int sum = currentMilliseconds + milliseconds;
            currentMilliseconds = (ushort)(sum > maxMilliseconds ? maxMilliseconds : sum);
        }

        public void Reset()
        {
            currentMilliseconds = 0;
        }

        public void ForceComplete()
        {
            currentMilliseconds = maxMilliseconds;
        }

        /// <summary>
        /// The share of the time that has passed, from 0 to 1; a timer with no time is done.
        /// </summary>
        public float PercentDone()
        {
            if (maxMilliseconds == 0)
                return 1f;
            return (float)currentMilliseconds / maxMilliseconds;
        }

        public bool Done { get { return currentMilliseconds >= maxMilliseconds; } }
        public ushort MaxMilliseconds { get { return maxMilliseconds; } set { maxMilliseconds = value; } }
        public ushort CurrentMilliseconds { get { return currentMilliseconds; } set { currentMilliseconds = value; } }
    }
}
