using System;
using System.Globalization;

namespace TORLATIX.Core
{
    /// <summary>
    /// Number parsing for argument fields and file name parts. Surrounding spaces are ignored and
    /// a text that does not parse reads as 0.
    /// </summary>
    public static class clsNum
    {
        public static int ToInt(string text)
        {
            int value;
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        public static double ToDbl(string text)
        {
            double value;
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0;
        }
    }
}
