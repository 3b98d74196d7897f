using System;
using System.IO;
using System.Text.RegularExpressions;

namespace TORLATIX.Core
{
    /// <summary>
    /// File helpers.
    /// </summary>
    public static class clsFH
    {
        /// <summary>
        /// The files of dir that match pattern, in natural order: digit runs compare by their
        /// value, so SA_90.jpg comes before SA_180.jpg.
        /// </summary>
        public static FileInfo[] GetSortedFilenames(DirectoryInfo dir, string pattern)
        {
            FileInfo[] files = dir.GetFiles(pattern);
            Array.Sort(files, (a, b) => CompareNatural(a.Name, b.Name));
            return files;
        }

        private static int CompareNatural(string a, string b)
        {
            // Splitting on a captured group keeps the digit runs at the odd indices.
            string[] partsA = Regex.Split(a, "([0-9]+)");
            string[] partsB = Regex.Split(b, "([0-9]+)");
            for (int i = 0; i < Math.Min(partsA.Length, partsB.Length); i++)
            {
                int result = (i % 2 == 1) ? decimal.Parse(partsA[i]).CompareTo(decimal.Parse(partsB[i])) : string.Compare(partsA[i], partsB[i], StringComparison.OrdinalIgnoreCase);
                if (result != 0) return result;
            }
            return partsA.Length.CompareTo(partsB.Length);
        }
    }
}
