using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using TORLATIX.Tech;

namespace TORLATIX.ScanEx.Base
{
    /// <summary>
    /// An image held as float values [row, column, channel], either RGB (0-255) or YUV after
    /// RGBtoYUV (BT.601, U and V centred on 0, so a black image is 0 in both). Rows run round the
    /// pipe, so row positions wrap around the height wherever a method says so.
    /// </summary>
    public class clsBMP
    {
        private float[,,] m_data;

        public int width
        {
            get { return m_data.GetLength(1); }
        }
        public int height
        {
            get { return m_data.GetLength(0); }
        }

        public clsBMP(int width, int height)
        {
            m_data = new float[height, width, 3];
        }
        public clsBMP(clsBMP bmp)
        {
            m_data = (float[,,])bmp.m_data.Clone();
        }
        public clsBMP(clsBMP bmp, Rectangle region) : this(region.Width, region.Height)
        {
            Copy(bmp, region, this, 0, 0);
        }
        /// <summary>
        /// Loads an image file through a FileStream, so that MONO_IOMAP also maps the backslashes
        /// of the path.
        /// </summary>
        public clsBMP(string filename)
        {
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
            using (Bitmap bmp = new Bitmap(fs))
            {
                m_data = new float[bmp.Height, bmp.Width, 3];
                BitmapData bd = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                byte[] row = new byte[bd.Stride];
                for (int y = 0; y < height; y++)
                {
                    Marshal.Copy(bd.Scan0 + y * bd.Stride, row, 0, bd.Stride);
                    for (int x = 0; x < width; x++)
                    {
                        // The bytes of a pixel are stored as B, G, R.
                        for (int c = 0; c < 3; c++)
                        {
                            m_data[y, x, c] = row[3 * x + 2 - c];
                        }
                    }
                }
                bmp.UnlockBits(bd);
            }
        }

        /// <summary>
        /// Saves the RGB image as JPEG; compression is in percent, so the JPEG quality is 100
        /// minus compression.
        /// </summary>
        public void SaveJPG(string filename, int compression)
        {
            using (Bitmap bmp = new Bitmap(width, height, PixelFormat.Format24bppRgb))
            {
                BitmapData bd = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
                byte[] row = new byte[bd.Stride];
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        for (int c = 0; c < 3; c++)
                        {
                            row[3 * x + 2 - c] = (byte)clsMath.Clamp((int)Math.Round(m_data[y, x, c]), 0, 255);
                        }
                    }
                    Marshal.Copy(row, 0, bd.Scan0 + y * bd.Stride, bd.Stride);
                }
                bmp.UnlockBits(bd);

                ImageCodecInfo jpeg = Array.Find(ImageCodecInfo.GetImageEncoders(), codec => codec.FormatID == ImageFormat.Jpeg.Guid);
                EncoderParameters parameters = new EncoderParameters(1);
                parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)(100 - compression));
                using (FileStream fs = new FileStream(filename, FileMode.Create))
                {
                    bmp.Save(fs, jpeg, parameters);
                }
            }
        }

        public void RGBtoYUV()
        {
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    float r = m_data[y, x, 0];
                    float g = m_data[y, x, 1];
                    float b = m_data[y, x, 2];
                    float lum = 0.299f * r + 0.587f * g + 0.114f * b;
                    m_data[y, x, 0] = lum;
                    m_data[y, x, 1] = 0.492f * (b - lum);
                    m_data[y, x, 2] = 0.877f * (r - lum);
                }
            }
        }

        public void YUVtoRGB()
        {
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    float lum = m_data[y, x, 0];
                    float u = m_data[y, x, 1];
                    float v = m_data[y, x, 2];
                    m_data[y, x, 0] = lum + v / 0.877f;
                    m_data[y, x, 2] = lum + u / 0.492f;
                    m_data[y, x, 1] = (lum - 0.299f * m_data[y, x, 0] - 0.114f * m_data[y, x, 2]) / 0.587f;
                }
            }
        }

        /// <summary>
        /// Copies region of this image, scaled to destwidth columns by linear interpolation; the
        /// height stays.
        /// </summary>
        public clsBMP ResizeBitmap(int destwidth, Rectangle region)
        {
            clsBMP result = new clsBMP(destwidth, region.Height);
            for (int x = 0; x < destwidth; x++)
            {
                double sx = region.X + (x + 0.5) * region.Width / destwidth - 0.5;
                int x0 = clsMath.Clamp((int)Math.Floor(sx), region.X, region.Right - 1);
                int x1 = Math.Min(x0 + 1, region.Right - 1);
                float f = (float)clsMath.Clamp(sx - x0, 0.0, 1.0);
                for (int y = 0; y < region.Height; y++)
                {
                    for (int c = 0; c < 3; c++)
                    {
                        result.m_data[y, x, c] = (1 - f) * m_data[region.Y + y, x0, c] + f * m_data[region.Y + y, x1, c];
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Copies the whole of bmp, or its region, to the top left corner of this image.
        /// </summary>
        public void FillImage(clsBMP bmp)
        {
            FillImage(bmp, new Rectangle(0, 0, bmp.width, bmp.height));
        }
        public void FillImage(clsBMP bmp, Rectangle region)
        {
            Copy(bmp, region, this, 0, 0);
        }

        /// <summary>
        /// Moves the region of this image to target; the region and target may overlap.
        /// </summary>
        public void CopyRegion(Rectangle region, Point target)
        {
            Copy(this, region, this, target.X, target.Y);
        }

        /// <summary>
        /// Copies region of src to (targetX, targetY) of dst; what falls outside either image is
        /// left out.
        /// </summary>
        private static void Copy(clsBMP src, Rectangle region, clsBMP dst, int targetX, int targetY)
        {
            int x0 = Math.Max(0, Math.Max(-region.X, -targetX));
            int x1 = Math.Min(region.Width, Math.Min(src.width - region.X, dst.width - targetX));
            for (int y = 0; y < region.Height && x1 > x0; y++)
            {
                int sy = region.Y + y;
                int ty = targetY + y;
                if (sy < 0 || sy >= src.height || ty < 0 || ty >= dst.height) continue;
                // Array.Copy keeps the source values when both ranges lie in the same array.
                Array.Copy(src.m_data, (sy * src.width + region.X + x0) * 3, dst.m_data, (ty * dst.width + targetX + x0) * 3, (x1 - x0) * 3);
            }
        }

        public float[,,] GetBrightness()
        {
            return (float[,,])m_data.Clone();
        }

        public void ChangeBrightness(float[,,] difference)
        {
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    for (int c = 0; c < 3; c++)
                    {
                        m_data[y, x, c] += difference[y, x, c];
                    }
                }
            }
        }

        /// <summary>
        /// Mean of each channel in rectThis of this image less the mean in rectOther of other. Rows
        /// wrap round the height and columns are held inside the image.
        /// </summary>
        public float[] GetBrightnessDiff(clsBMP other, Rectangle rectThis, Rectangle rectOther)
        {
            float[] meanThis = Mean(rectThis);
            float[] meanOther = other.Mean(rectOther);
            for (int c = 0; c < 3; c++)
            {
                meanThis[c] -= meanOther[c];
            }
            return meanThis;
        }

        private float[] Mean(Rectangle rect)
        {
            float[] sum = new float[3];
            for (int y = rect.Y; y < rect.Bottom; y++)
            {
                for (int x = rect.X; x < rect.Right; x++)
                {
                    for (int c = 0; c < 3; c++)
                    {
                        sum[c] += m_data[Wrap(y), clsMath.Clamp(x, 0, width - 1), c];
                    }
                }
            }
            for (int c = 0; c < 3; c++)
            {
                sum[c] /= Math.Max(1, rect.Width * rect.Height);
            }
            return sum;
        }

        private int Wrap(int y)
        {
            return ((y % height) + height) % height;
        }

        /// <summary>
        /// Luminance gradient at a pixel: the central differences across and along, added.
        /// Columns are held inside the image, rows wrap.
        /// </summary>
        private float Gradient(int x, int y)
        {
            return Math.Abs(GradientAcross(x, y)) + Math.Abs(GradientAlong(x, y));
        }
        private float GradientAcross(int x, int y)
        {
            return m_data[y, Math.Min(x + 1, width - 1), 0] - m_data[y, Math.Max(x - 1, 0), 0];
        }
        private float GradientAlong(int x, int y)
        {
            return m_data[Wrap(y + 1), x, 0] - m_data[Wrap(y - 1), x, 0];
        }

        /// <summary>
        /// Scores every template position whose rows y .. y + templatesize - 1 lie inside rect:
        /// array[y] becomes the summed luminance gradient of the template square at columns 1 ..
        /// templatesize.
        /// </summary>
        public void GetMostEdgeRectangle(ref float[] array, int templatesize, Rectangle rect)
        {
            float[] rowsum = new float[height];
            for (int y = Math.Max(rect.Y, 0); y < Math.Min(rect.Bottom, height); y++)
            {
                for (int x = 1; x <= templatesize; x++)
                {
                    rowsum[y] += Gradient(x, y);
                }
            }
            for (int y = Math.Max(rect.Y, 0); y <= rect.Bottom - templatesize && y < array.Length; y++)
            {
                array[y] = 0;
                for (int n = 0; n < templatesize; n++)
                {
                    array[y] += rowsum[y + n];
                }
            }
        }

        /// <summary>
        /// Finds the template in searcharea of this image by normalised cross-correlation of the
        /// luminance. Returns the best position with the template's size and sets probability to
        /// its score (1 is a perfect match). lastx, when not negative, is the hint of the previous
        /// templates: the median of their columns inside the search area, less one. A template
        /// that fits equally well along a line (an edge or stripe) scores nearly the same at many
        /// positions, so of the positions that miss a perfect score by at most twice as much as
        /// the best one, the one nearest to the median column wins.
        /// </summary>
        public Rectangle FCorrelateFast(clsBMP template, Rectangle searcharea, ref float probability, int lastx)
        {
            int tw = template.width;
            int th = template.height;
            int n = tw * th;
            double tmean = 0;
            double tdev = 0;
            for (int y = 0; y < th; y++)
            {
                for (int x = 0; x < tw; x++)
                {
                    tmean += template.m_data[y, x, 0];
                }
            }
            tmean /= n;
            for (int y = 0; y < th; y++)
            {
                for (int x = 0; x < tw; x++)
                {
                    tdev += Math.Pow(template.m_data[y, x, 0] - tmean, 2);
                }
            }

            Rectangle result = new Rectangle(searcharea.X, searcharea.Y, tw, th);
            int y0 = Math.Max(searcharea.Y, 0);
            int x0 = Math.Max(searcharea.X, 0);
            double[,] scores = new double[Math.Max(Math.Min(searcharea.Bottom, height) - th - y0 + 1, 0), Math.Max(Math.Min(searcharea.Right, width) - tw - x0 + 1, 0)];
            double best = -1;
            for (int sy = y0; sy < y0 + scores.GetLength(0); sy++)
            {
                for (int sx = x0; sx < x0 + scores.GetLength(1); sx++)
                {
                    double mean = 0;
                    double cross = 0;
                    double dev = 0;
                    for (int y = 0; y < th; y++)
                    {
                        for (int x = 0; x < tw; x++)
                        {
                            mean += m_data[sy + y, sx + x, 0];
                        }
                    }
                    mean /= n;
                    for (int y = 0; y < th; y++)
                    {
                        for (int x = 0; x < tw; x++)
                        {
                            double d = m_data[sy + y, sx + x, 0] - mean;
                            cross += d * (template.m_data[y, x, 0] - tmean);
                            dev += d * d;
                        }
                    }
                    // A flat patch or template correlates with nothing.
                    scores[sy - y0, sx - x0] = (dev > 0 && tdev > 0) ? cross / Math.Sqrt(dev * tdev) : 0;
                    if (scores[sy - y0, sx - x0] > best)
                    {
                        best = scores[sy - y0, sx - x0];
                        result.X = sx;
                        result.Y = sy;
                    }
                }
            }
            double chosen = best;
            int median = searcharea.X + lastx + 1;
            for (int sy = y0; sy < y0 + scores.GetLength(0) && lastx >= 0; sy++)
            {
                for (int sx = x0; sx < x0 + scores.GetLength(1); sx++)
                {
                    double score = scores[sy - y0, sx - x0];
                    int distance = Math.Abs(sx - median);
                    int chosenDistance = Math.Abs(result.X - median);
                    if (1 - score <= 2 * (1 - best) && (distance < chosenDistance || (distance == chosenDistance && score > chosen)))
                    {
                        chosen = score;
                        result.X = sx;
                        result.Y = sy;
                    }
                }
            }
            probability = (float)Math.Max(chosen, 0);
            return result;
        }

        /// <summary>
        /// Places strip into this image and returns the new filled width. Strip column 0 lands on
        /// column actualwidth - overlap; column actualwidth - overlap + j of row i takes the strip
        /// sampled at flow[i, j] (rows wrap round the height; an X below 0 leaves the column as it
        /// is). Over the old filled width the strip is faded in from left to right. With
        /// notranslation the flow is not trusted and the strip is placed as it is.
        /// </summary>
        public int BlendImage(clsBMP strip, PointF[,] flow, int overlap, bool notranslation, int actualwidth)
        {
            int start = actualwidth - overlap;
            int columns = flow.GetLength(1);
            for (int i = 0; i < Math.Min(height, flow.GetLength(0)); i++)
            {
                for (int j = 0; j < columns; j++)
                {
                    int t = start + j;
                    PointF p = notranslation ? new PointF(j, i) : flow[i, j];
                    if (t < 0 || t >= width || p.X < 0) continue;

                    int x0 = Math.Min((int)p.X, strip.width - 1);
                    int x1 = Math.Min(x0 + 1, strip.width - 1);
                    int y0 = (int)Math.Floor(p.Y);
                    float fx = clsMath.Clamp(p.X - x0, 0f, 1f);
                    float fy = p.Y - y0;
                    float weight = (t < actualwidth) ? (float)(t - start + 1) / (overlap + 1) : 1;
                    for (int c = 0; c < 3; c++)
                    {
                        float top = (1 - fx) * strip.m_data[strip.Wrap(y0), x0, c] + fx * strip.m_data[strip.Wrap(y0), x1, c];
                        float bottom = (1 - fx) * strip.m_data[strip.Wrap(y0 + 1), x0, c] + fx * strip.m_data[strip.Wrap(y0 + 1), x1, c];
                        m_data[i, t, c] = (1 - weight) * m_data[i, t, c] + weight * ((1 - fy) * top + fy * bottom);
                    }
                }
            }
            return start + columns;
        }

        /// <summary>
        /// Sharpens the image with a 3 x 3 Laplacian: each value gets four times itself less its
        /// four neighbours added.
        /// </summary>
        public void SharpenFilter()
        {
            float[,,] source = GetBrightness();
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    for (int c = 0; c < 3; c++)
                    {
                        m_data[y, x, c] = 5 * source[y, x, c] - source[Math.Max(y - 1, 0), x, c] - source[Math.Min(y + 1, height - 1), x, c]
                            - source[y, Math.Max(x - 1, 0), c] - source[y, Math.Min(x + 1, width - 1), c];
                    }
                }
            }
        }

        /// <summary>
        /// Median filter with a (2 radius + 1) square window, applied only inside rect.
        /// </summary>
        public void MedianFilter(int radius, Rectangle rect)
        {
            float[,,] source = GetBrightness();
            float[] window = new float[(2 * radius + 1) * (2 * radius + 1)];
            rect.Intersect(new Rectangle(0, 0, width, height));
            for (int y = rect.Y; y < rect.Bottom; y++)
            {
                for (int x = rect.X; x < rect.Right; x++)
                {
                    for (int c = 0; c < 3; c++)
                    {
                        int n = 0;
                        for (int dy = -radius; dy <= radius; dy++)
                        {
                            for (int dx = -radius; dx <= radius; dx++)
                            {
                                window[n++] = source[Wrap(y + dy), clsMath.Clamp(x + dx, 0, width - 1), c];
                            }
                        }
                        m_data[y, x, c] = clsMath.Combsort(window);
                    }
                }
            }
        }

        /// <summary>
        /// Turns rect into an edge image: the luminance gradient, kept only where it is not smaller
        /// than both neighbours across its main direction (left and right where the change runs
        /// across, above and below where it runs along, each only when its flag is set).
        /// </summary>
        public void NonMaxSuppression(Rectangle rect, bool horizontal, bool vertical)
        {
            rect.Intersect(new Rectangle(0, 0, width, height));
            // Gradient and direction are both taken before any value is overwritten.
            float[,] gradient = new float[height, width];
            bool[,] across = new bool[height, width];
            for (int y = rect.Y; y < rect.Bottom; y++)
            {
                for (int x = rect.X; x < rect.Right; x++)
                {
                    gradient[y, x] = Gradient(x, y);
                    across[y, x] = Math.Abs(GradientAcross(x, y)) >= Math.Abs(GradientAlong(x, y));
                }
            }
            for (int y = rect.Y; y < rect.Bottom; y++)
            {
                for (int x = rect.X; x < rect.Right; x++)
                {
                    float g = gradient[y, x];
                    bool suppressed = across[y, x]
                        ? horizontal && (g < gradient[y, Math.Max(x - 1, rect.X)] || g < gradient[y, Math.Min(x + 1, rect.Right - 1)])
                        : vertical && (g < gradient[Math.Max(y - 1, rect.Y), x] || g < gradient[Math.Min(y + 1, rect.Bottom - 1), x]);
                    m_data[y, x, 0] = suppressed ? 0 : g;
                    m_data[y, x, 1] = 0;
                    m_data[y, x, 2] = 0;
                }
            }
        }

        /// <summary>
        /// The row offset that brings the centre of the image, the row about which its rows are
        /// most nearly mirrored, to the row of the clock hour startangle. Only offsets within
        /// window of lastOffset and at most limit are tried; with none to try, lastOffset stays.
        /// </summary>
        public int calcShift2Center(int lastOffset, int window, int limit, int startangle)
        {
            int target = (int)(cAnalyserConsts.TIME2PIXEL[startangle % 12] * height);
            int result = lastOffset;
            float bestScore = float.MaxValue;
            for (int offset = Math.Max(lastOffset - window, -limit); offset <= Math.Min(lastOffset + window, limit); offset++)
            {
                // After Shift(offset) row target shows row target - offset of this image.
                float score = 0;
                for (int d = 1; d < height / 4; d++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        score += Math.Abs(m_data[Wrap(target - offset + d), x, 0] - m_data[Wrap(target - offset - d), x, 0]);
                    }
                }
                if (score < bestScore)
                {
                    bestScore = score;
                    result = offset;
                }
            }
            return result;
        }

        /// <summary>
        /// Rolls the rows down by offset, wrapping round the height; the startangle row then shows
        /// the centre that calcShift2Center found.
        /// </summary>
        public void Shift(int offset, int startangle)
        {
            float[,,] source = GetBrightness();
            for (int y = 0; y < height; y++)
            {
                Array.Copy(source, Wrap(y - offset) * width * 3, m_data, y * width * 3, width * 3);
            }
        }
    }
}
