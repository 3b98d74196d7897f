using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using TORLATIX.ScanEx.Base;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A scan folder for the tests: a picture of random spots, lines and bars cut into strips 120 px wide and
/// 90 px apart (overlap 30, so halfoverlap 15 at 1 pixel per mm), named SA_&lt;distance&gt;.jpg in
/// root/scan, with an empty FRONTVIEW folder beside it.
/// </summary>
class clsScanFolder
{
    public string root = Path.Combine(Path.GetTempPath(), "pptest" + Guid.NewGuid().ToString("N"));
    public string scan;
    public string frontview;
    public float[,,] picture;
    public int notEnoughCalls;

    /// <summary>
    /// Strip k is rolled down by k * roll rows round the height; mirrored makes every column
    /// symmetric about the middle row; vignette lightens the middle of each strip and darkens its
    /// edges by that many levels, as uneven lighting does.
    /// </summary>
    public clsScanFolder(int strips, int height, double roll = 0, bool mirrored = false, int vignette = 0)
    {
        scan = Path.Combine(root, "scan");
        frontview = Path.Combine(root, "FRONTVIEW");
        Directory.CreateDirectory(scan);
        Directory.CreateDirectory(frontview);
        Random random = new Random(7);
        using (Bitmap bmp = new Bitmap(90 * strips + 30, height))
        {
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.FromArgb(90, 80, 70));
                for (int i = 0; i < bmp.Width * height / 300; i++)
                {
                    Color color = Color.FromArgb(random.Next(256), random.Next(256), random.Next(256));
                    int x = random.Next(bmp.Width), y = random.Next(height), size = 5 + random.Next(40);
                    // Straight lines and edges fit equally well all along themselves.
                    if (i % 3 == 0) g.FillEllipse(new SolidBrush(color), x, y, size, size);
                    else if (i % 3 == 1) g.DrawLine(new Pen(color, 1 + random.Next(4)), x, y, x + random.Next(-60, 60), y + random.Next(-60, 60));
                    else g.FillRectangle(new SolidBrush(color), x, y, size, size / 2);
                }
            }
            for (int y = 1; mirrored && y < height / 2; y++)
            {
                for (int x = 0; x < bmp.Width; x++) bmp.SetPixel(x, height / 2 + y, bmp.GetPixel(x, height / 2 - y));
            }
            Save(bmp, Path.Combine(root, "picture.png"), ImageFormat.Png);
            for (int k = 0; k < strips; k++)
            {
                using (Bitmap strip = new Bitmap(120, height))
                {
                    int shift = (int)(k * roll);
                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < 120; x++)
                        {
                            Color color = bmp.GetPixel(90 * k + x, y);
                            int light = (int)(vignette * (1 - 2 * Math.Pow((x - 59.5) / 59.5, 2)));
                            strip.SetPixel(x, (y + shift) % height, Color.FromArgb(clsMath.Clamp(color.R + light, 0, 255), clsMath.Clamp(color.G + light, 0, 255), clsMath.Clamp(color.B + light, 0, 255)));
                        }
                    }
                    Save(strip, Path.Combine(scan, "SA_" + (90 * k) + ".jpg"), ImageFormat.Jpeg);
                }
            }
        }
        picture = new clsBMP(Path.Combine(root, "picture.png")).GetBrightness();
    }

    private static void Save(Bitmap bmp, string file, ImageFormat format)
    {
        using (FileStream fs = new FileStream(file, FileMode.Create)) bmp.Save(fs, format);
    }

    public void AddFrontview(string name)
    {
        File.WriteAllText(Path.Combine(frontview, name), "front view");
    }

    /// <summary>
    /// Joins the handlers as the form does and runs OpenFolder on a thread of its own, as the
    /// form's thread; onDoEvents gets the number of each DoEvents call. Fails when the run does
    /// not end within two minutes.
    /// </summary>
    public void Run(clsPostProcess postProcess, Action<int> onDoEvents = null)
    {
        int calls = 0;
        postProcess.UpdateFilename += name => { };
        postProcess.UpdateQuality += quality => { };
        postProcess.UpdateTime += time => { };
        postProcess.SetProgress += value => { };
        postProcess.SetMaxProgress += maximum => { };
        postProcess.SetFormText += text => { };
        postProcess.Finished += () => true;
        postProcess.DoEvents += () => { if (onDoEvents != null) onDoEvents(++calls); };
        postProcess.NotEnoughSA += () => notEnoughCalls++;
        Exception error = null;
        Thread thread = new Thread(() => { try { postProcess.OpenFolder(); } catch (Exception e) { error = e; } });
        thread.IsBackground = true;
        thread.Start();
        Assert.True(thread.Join(TimeSpan.FromMinutes(2)), "OpenFolder did not end");
        Assert.Null(error);
    }

    public string[] Files(string folder, string pattern)
    {
        return Directory.GetFiles(folder, pattern).Select(Path.GetFileName).OrderBy(name => name).ToArray();
    }

    /// <summary>
    /// The log, read while the program may still hold it open.
    /// </summary>
    public string[] Log()
    {
        using (FileStream fs = new FileStream(Path.Combine(scan, "PostProcessLogfile.csv"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        using (StreamReader reader = new StreamReader(fs))
        {
            return reader.ReadToEnd().Split('\n');
        }
    }

    /// <summary>
    /// Lays the newSS segments side by side from picture column 15 (half the overlap is cut at the
    /// start) and returns, for every block of 30 columns, the shift against the picture, -2 .. 2
    /// columns and rows, that fits best; (0, 0) everywhere means no doubled, missing or moved
    /// columns or rows.
    /// </summary>
    public Point[] CompareWithPicture()
    {
        var blocks = new System.Collections.Generic.List<Point>();
        int column = 15;
        foreach (string name in Files(scan, "newSS*.jpg"))
        {
            float[,,] segment = new clsBMP(Path.Combine(scan, name)).GetBrightness();
            int height = segment.GetLength(0);
            for (int x0 = 0; x0 + 30 <= segment.GetLength(1); x0 += 30)
            {
                Point best = Point.Empty;
                float bestDifference = float.MaxValue;
                for (int dx = -2; dx <= 2; dx++)
                for (int dy = -2; dy <= 2; dy++)
                {
                    float difference = 0;
                    for (int y = 0; y < height; y += 4)
                    {
                        for (int x = x0; x < x0 + 30 && column + x + dx < picture.GetLength(1); x++)
                        {
                            for (int c = 0; c < 3; c++) difference += Math.Abs(segment[y, x, c] - picture[(y + dy + height) % height, column + x + dx, c]);
                        }
                    }
                    if (difference < bestDifference)
                    {
                        bestDifference = difference;
                        best = new Point(dx, dy);
                    }
                }
                blocks.Add(best);
            }
            column += segment.GetLength(1);
        }
        return blocks.ToArray();
    }

    /// <summary>
    /// Mean difference per colour level between the newSS segments, laid side by side from picture
    /// column 15, and the picture.
    /// </summary>
    public float Difference()
    {
        float sum = 0;
        int count = 0;
        int column = 15;
        foreach (string name in Files(scan, "newSS*.jpg"))
        {
            float[,,] segment = new clsBMP(Path.Combine(scan, name)).GetBrightness();
            for (int y = 0; y < segment.GetLength(0); y++)
            {
                for (int x = 0; x < segment.GetLength(1) && column + x < picture.GetLength(1); x++)
                {
                    for (int c = 0; c < 3; c++, count++) sum += Math.Abs(segment[y, x, c] - picture[y, column + x, c]);
                }
            }
            column += segment.GetLength(1);
        }
        return sum / count;
    }

    /// <summary>
    /// Summed luminance change between neighbouring columns of the newSS segments.
    /// </summary>
    public float Sharpness()
    {
        float sum = 0;
        foreach (string name in Files(scan, "newSS*.jpg"))
        {
            clsBMP segment = new clsBMP(Path.Combine(scan, name));
            segment.RGBtoYUV();
            float[,,] values = segment.GetBrightness();
            for (int y = 0; y < values.GetLength(0); y++)
            {
                for (int x = 1; x < values.GetLength(1); x++) sum += Math.Abs(values[y, x, 0] - values[y, x - 1, 0]);
            }
        }
        return sum;
    }
}
