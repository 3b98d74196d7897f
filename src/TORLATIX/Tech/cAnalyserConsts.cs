namespace TORLATIX.Tech
{
    public static class cAnalyserConsts
    {
        /// <summary>
        /// Row of each clock hour as a share of the image height: a side scan runs once round the
        /// pipe from 12 o'clock at the top, so 3 o'clock is a quarter and 6 o'clock half way down.
        /// </summary>
        public static readonly float[] TIME2PIXEL = { 0f, 1f / 12, 2f / 12, 3f / 12, 4f / 12, 5f / 12, 6f / 12, 7f / 12, 8f / 12, 9f / 12, 10f / 12, 11f / 12 };
    }
}
