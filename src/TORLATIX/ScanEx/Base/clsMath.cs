using System;

namespace TORLATIX.ScanEx.Base
{
    public static class clsMath
    {
        public static T Clamp<T>(T value, T min, T max) where T : IComparable<T>
        {
            if (value.CompareTo(min) < 0) return min;
            if (value.CompareTo(max) > 0) return max;
            return value;
        }

        /// <summary>
        /// Sorts the array in place, ascending, and returns its middle element (the median for an
        /// odd length).
        /// </summary>
        public static T Combsort<T>(T[] array) where T : IComparable<T>
        {
            int gap = array.Length;
            bool swapped = true;
            while (gap > 1 || swapped)
            {
                gap = Math.Max(1, (int)(gap / 1.3));
                swapped = false;
                for (int i = 0; i + gap < array.Length; i++)
                {
                    if (array[i].CompareTo(array[i + gap]) > 0)
                    {
                        T temp = array[i];
                        array[i] = array[i + gap];
                        array[i + gap] = temp;
                        swapped = true;
                    }
                }
            }
            return array[array.Length / 2];
        }

        /// <summary>
        /// Sorts the first length columns of a two-row array in place, ascending by the given row;
        /// both rows of a column move together.
        /// </summary>
        public static void Combsort(ref float[,] values, int length, int row)
        {
            int gap = length;
            bool swapped = true;
            while (gap > 1 || swapped)
            {
                gap = Math.Max(1, (int)(gap / 1.3));
                swapped = false;
                for (int i = 0; i + gap < length; i++)
                {
                    if (values[row, i] > values[row, i + gap])
                    {
                        for (int r = 0; r < 2; r++)
                        {
                            float temp = values[r, i];
                            values[r, i] = values[r, i + gap];
                            values[r, i + gap] = temp;
                        }
                        swapped = true;
                    }
                }
            }
        }
    }
}
