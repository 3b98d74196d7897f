/*
 * Builds one long stitched output from a folder of SA*.jpg images and saves it as jpg segments,
 * configured by semicolon-separated arguments. OpenFolder makes the first image the search image,
 * then feeds the other images into a queue read by PreprocessingJob, which converts them and
 * optionally corrects rotation into a second queue for MatchingJob. MatchingJob matches each
 * template against the right end of the shared static output in clsPPImages and hands stripes on
 * through a third queue that SSwriteJob writes as tempSS files. After matching, OpenFolder saves
 * what remains of the output, logs totals, and on confirmation tags FV images with angles and
 * renames tempSS files to newSS. FormClosedEvent is the abort path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using TORLATIX.Core;
using TORLATIX.Tech;
using TORLATIX.ScanEx.Base;
using TORLATIX.ScanExplorer.PostProcess;

public class clsPostProcess
{
    public delegate void UpdateFilenameDelegate(string filename);
    public delegate void UpdateQualityDelegate(string quality);
    public delegate void UpdateTimeDelegate(string time);

    public delegate void SetProgressDelegate(int value);
    public delegate void SetMaxProgressDelegate(int maximum);
    public delegate void SetFormTextDelegate(string text);

    /// <summary>
    /// OpenFolder copies tagged FV files and renames tempSS segments only when this returns true.
    /// </summary>
    public delegate bool FinishedDelegate();
    public delegate void DoEventsDelegate();
    public delegate void NotEnoughSADelegate();

    /// <summary>
    /// The events are raised with no null check, so each needs a handler before OpenFolder starts;
    /// MatchingJob and InitializeTemplate raise theirs from a worker task, not the calling thread.
    /// </summary>
    public event UpdateFilenameDelegate UpdateFilename;
    public event UpdateQualityDelegate UpdateQuality;
    public event UpdateTimeDelegate UpdateTime;
    public event SetProgressDelegate SetProgress;
    public event SetMaxProgressDelegate SetMaxProgress;
    public event SetFormTextDelegate SetFormText;
    public event FinishedDelegate Finished;
    public event DoEventsDelegate DoEvents;
    public event NotEnoughSADelegate NotEnoughSA;

    /// <summary>
    /// Every argument is appended with a trailing space, so {"a;b", "c"} becomes "a;b c ".
    /// </summary>
    private string m_arguments = "";
    private clsPPSearchzone m_searchzone;
    /// <summary>
    /// Number of templates matched so far; divisor for the quality figure and the remaining-time
    /// estimate.
    /// </summary>
    private int m_count;
    private bool m_initDone;
    private clsPPConfigParams m_config;
    /// <summary>
    /// Set on bad arguments, too few files, the end of OpenFolder or an abort; polled by the
    /// feeding loop and MatchingJob.
    /// </summary>
    private bool m_exit;

    /// <summary>
    /// SA carries raw images from the calling thread to PreprocessingJob, images carries prepared
    /// pairs to MatchingJob, and SS carries output segments to SSwriteJob.
    /// </summary>
    private clsPPObjectQueue m_queueSA;
    private clsPPObjectQueue m_queueSS;
    private clsPPObjectQueue m_queueimages;
    private FileInfo[] m_filelist;
    private int m_numberOfFiles;
    /// <summary>
    /// False while SSwriteJob handles an item and true once it has saved one; MatchingJob waits on
    /// it before cancelling the writer.
    /// </summary>
    private bool m_killSSwriteJob = false;

    private CancellationTokenSource m_matchingCts;
    private CancellationTokenSource m_preprocessingCts;
    private CancellationTokenSource m_SSwriteCts;
    private Task m_matchingTask;
    private Task m_preprocessingTask;
    private Task m_SSwriteTask;

    /// <summary>
    /// Offset applied to the previous image, carried from one image to the next; it starts at 0.
    /// </summary>
    private int lastOffset;
    /// <summary>
    /// Indexed by file index and filled only with rotation correction on; index 0 stays 0 because
    /// preprocessing starts at file 1.
    /// </summary>
    private float[] m_distArray;
    private int[] m_angleArray;

    public bool initDone
    {
        get { return m_initDone; }
    }
    public string arguments
    {
        get { return m_arguments; }
    }
    public bool exit
    {
        get { return m_exit; }
    }
    public clsPPConfigParams config
    {
        get { return m_config; }
    }

    public clsPostProcess(string[] Args)
    {
        m_exit = false;

        foreach (string s in Args)
        {
            m_arguments += s + " ";
        }

        if (Args.Length >= 1)
        {
            // Because arguments are joined with spaces first, the last field keeps the trailing
            // space and a space inside an argument stays in its field.
            string[] parameters = m_arguments.Split(";".ToCharArray());

            if (parameters.Length >= 5)
            {
                m_config = new clsPPConfigParams(parameters);

                // Compression may be 0; every other numeric setting must be positive, the log must
                // have opened and the path must not be empty.
                if (m_config.logfile != StreamWriter.Null && m_config.path.Length > 0 && m_config.overlap > 0 && m_config.pixelPerMM > 0 && m_config.compression >= 0 && m_config.SSwidth > 0 && m_config.startangle > 0 && m_config.waterwidth > 0)
                {
                    m_initDone = true;
                }
                else
                {
                    m_exit = true;
                    m_initDone = false;
                }
            }
            else
            {
                m_exit = true;
                m_initDone = false;
            }
        }
        else
        {
            m_exit = true;
            m_initDone = false;
        }
    }

    public void OpenFolder()
    {
        Thread.CurrentThread.Name = "mainthread";

        DirectoryInfo dir = new DirectoryInfo(m_config.path);
        // FRONTVIEW is a sibling of the image folder, used only when tagging FV files after a
        // confirmed finish.
        DirectoryInfo frontview = new DirectoryInfo(dir.Parent.FullName + "\\FRONTVIEW");

        // Leftover segments from an earlier run are deleted so the final tempSS-to-newSS rename
        // does not pick them up.
        foreach (FileInfo f in dir.GetFiles("tempSS*.*"))
        {
            f.Delete();
        }
        foreach (FileInfo f in dir.GetFiles("newSS*.*"))
        {
            f.Delete();
        }

        m_filelist = clsFH.GetSortedFilenames(dir, "SA*.jpg");
        m_numberOfFiles = m_filelist.Length;
        m_angleArray = new int[m_numberOfFiles];
        m_distArray = new float[m_numberOfFiles];

        // With fewer than two images no task is started, so FormClosedEvent later sees null tasks.
        if (m_numberOfFiles < 2)
        {
            m_exit = true;
            NotEnoughSA();
            return;
        }

        SetMaxProgress(m_numberOfFiles);

        Stopwatch sw1 = new Stopwatch();
        sw1.Start();

        // File 0 only seeds the search image; all three jobs begin at file 1, so each takes
        // exactly one item per file.
        InitializeFirstSearchImage(m_filelist[0]);

        // Queues and the search zone must exist before the tasks start, since the tasks consume at
        // once.
        m_queueSA = new clsPPObjectQueue();
        m_queueSS = new clsPPObjectQueue();
        m_queueimages = new clsPPObjectQueue();

        m_matchingCts = new CancellationTokenSource();
        m_matchingTask = Task.Run(() => MatchingJob(m_matchingCts.Token), m_matchingCts.Token);

        m_preprocessingCts = new CancellationTokenSource();
        m_preprocessingTask = Task.Run(() => PreprocessingJob(m_preprocessingCts.Token), m_preprocessingCts.Token);

        m_SSwriteCts = new CancellationTokenSource();
        m_SSwriteTask = Task.Run(() => SSwriteJob(m_SSwriteCts.Token), m_SSwriteCts.Token);


        for (int fileindex = 1; fileindex < m_numberOfFiles; fileindex++)
        {
            m_queueSA.Produce(new clsBMP(m_filelist[fileindex].FullName));
            DoEvents();

            // The feeder produces, then waits while more than three items are queued, so at most
            // four sit waiting.
            while (m_queueSA.Length > 3 && !m_exit) { Thread.Sleep(1); }
            if (m_exit) break;
        }

        // Busy-waits until matching has ended; a faulted or cancelled task also ends the wait.
        while (!m_matchingTask.IsCompleted) { Thread.Sleep(1); }
        if (!m_exit)
        {
            // The end distance adds the last image's width less overlap, in millimetres: distMM
            // 1000, width 800, overlap 100, pixelPerMM 2 give 1350.
            m_config.distMMend = m_config.distMM + ((clsPPImages.m_image2original.width - m_config.overlap) / m_config.pixelPerMM);

            // Remove black bar at the end
            int destwidth = (int)Math.Round((m_config.distMMend - m_config.distMMbegin) * m_config.pixelPerMM);
            // The filled region up to actualwidth less half the overlap is scaled to the measured
            // span: 0 to 1350 mm at 2 pixels per mm gives 2700 pixels.
            clsPPImages.m_output = new clsBMP(clsPPImages.m_output.ResizeBitmap(destwidth, new Rectangle(0, 0, m_config.actualwidth - m_config.overlap / 2, clsPPImages.m_output.height)));

            if (clsPPImages.m_output.width > m_config.SSwidth)
            {
                // The first segment's end distance is scaled by its share of the width: span 1350
                // mm over 2700 pixels with SSwidth 2000 gives 1000.
                m_config.distMMend = m_config.distMMbegin + ((m_config.distMMend - m_config.distMMbegin) * m_config.SSwidth / clsPPImages.m_output.width);

                clsPPImages.SaveSSImage(m_config, new Rectangle(0, 0, m_config.SSwidth, clsPPImages.m_output.height), m_config.SSwidth);

                // The full end distance is restored for the remainder segment.
                m_config.distMMend = m_config.distMM + ((clsPPImages.m_image2original.width - m_config.overlap) / m_config.pixelPerMM);

                clsPPImages.SaveSSImage(m_config, new Rectangle(m_config.SSwidth, 0, clsPPImages.m_output.width - m_config.SSwidth, clsPPImages.m_output.height), (clsPPImages.m_output.width - m_config.SSwidth));
            }
            else
            {
                clsPPImages.SaveSSImage(m_config, new Rectangle(0, 0, clsPPImages.m_output.width, clsPPImages.m_output.height), clsPPImages.m_output.width);
            }

            double sw1_total = sw1.ElapsedMilliseconds;
            if (m_config.consoleoutput) Console.WriteLine("Total Time: {0,4}ms", (int)sw1_total);

            m_config.WriteToLogfile("Total Time [sec];" + (sw1_total / 1000).ToString("F2") + "\n");
            m_config.WriteToLogfile("Distance [m];" + (m_config.distMMend / 1000).ToString("F2") + "\n");
            // Millimetres over milliseconds divided by 60 equals metres per minute: 1350 mm in
            // 60000 ms logs 1.35.
            m_config.WriteToLogfile("Speed [m/min];" + (m_config.distMMend / (sw1_total / 60)).ToString("F2") + "\n");
            m_config.WriteToLogfile("Quality [%];" + (m_config.correctMatching * 100 / (m_count * m_config.numberofTemplates)).ToString());

            m_config.logfile.Close();

            if (Finished())
            {
                // Each FV file takes the angle of the first image at or beyond its distance, read
                // between the first and second underscore.
                foreach (FileInfo f in frontview.GetFiles("FV*.jpg"))
                {
                    int i, index = 0;
                    string newfilename = f.FullName;
                    float distsa = (float)clsNum.ToDbl(f.Name.Split("_".ToCharArray())[1]);
                    // index counts leading entries below the FV distance: distances 0, 100, 200,
                    // 300 and FV distance 150 give index 2; it never passes the last file.
                    for (i = 0; i < m_numberOfFiles - 1; i++)
                    {
                        if (m_distArray[index] < distsa) index++;
                    }

                    string a = m_angleArray[index].ToString();
                    string[] hf = f.Name.Split("_".ToCharArray());
                    // Up to five parts gets the angle appended before the extension; exactly six
                    // has the sixth part, which holds the extension, replaced by angle plus
                    // extension; more than six has it replaced outright.
                    if (hf.Length <= 5)
                    {
                        int poi = newfilename.LastIndexOf(".");
                        newfilename = newfilename.Insert(poi, "_" + a);
                    }

                    else if (hf.Length > 6)
                    {
                        hf[5] = a;
                        newfilename = Path.Combine(f.DirectoryName, string.Join("_", hf));

                    }
                    else
                    {
                        hf[5] = a + f.Extension;
                        newfilename = Path.Combine(f.DirectoryName, string.Join("_", hf));
                    }
                    // The tagged copy gets a "tmp" prefix, so the original FV file stays in place; a
                    // copy from an earlier run is overwritten.
                    newfilename = newfilename.Insert(newfilename.LastIndexOf(Path.DirectorySeparatorChar) + 1, "tmp");
                    f.CopyTo(newfilename, true);
                }

                foreach (FileInfo f in dir.GetFiles("tempSS*.*"))
                {
                    // Dropping the first four characters turns tempSS0001_... into newSS0001_....
                    File.Move(f.FullName, dir.FullName + "\\new" + f.Name.Substring(4));
                }
            }

            m_exit = true;
        }
    }

    /// <summary>
    /// Loops until its token is cancelled by MatchingJob or FormClosedEvent; the cancellation
    /// exception ends the task.
    /// </summary>
    public void SSwriteJob(CancellationToken cancellationToken)
    {
        while (true)
        {
            cancellationToken.ThrowIfCancellationRequested();

            clsPPOutputImageObject outputimage = (clsPPOutputImageObject)m_queueSS.Consume(cancellationToken);

            m_killSSwriteJob = false;

            clsBMP imgOut = new clsBMP(outputimage.m_output.ResizeBitmap(outputimage.m_destwidth, outputimage.m_region));
            // Images are held in YUV during processing, so the segment is converted back before
            // saving.
            imgOut.YUVtoRGB();

            if (outputimage.m_sharpen) imgOut.SharpenFilter();

            // File 3 from 1200 to 2400 mm, 2000 pixels wide, becomes
            // tempSS0003_001200_002400_2000.jpg; larger values simply widen their field.
            string filename = "\\tempSS" + outputimage.m_filenumber.ToString("D4") + "_" + outputimage.m_distMMbegin.ToString("D6") + "_" + outputimage.m_distMMend.ToString("D6") + "_" + imgOut.width.ToString("D4") + ".jpg";

            imgOut.SaveJPG(outputimage.m_path + filename, outputimage.m_compression);

            m_killSSwriteJob = true;
        }
    }

    private void PreprocessingJob(CancellationToken cancellationToken)
    {
        for (int fileindex = 1; fileindex < m_numberOfFiles; fileindex++)
        {
            cancellationToken.ThrowIfCancellationRequested();

            clsBMP image2original = new clsBMP((clsBMP)m_queueSA.Consume(cancellationToken));
            image2original.RGBtoYUV();
            // Filtering is confined to the leftmost templatesize + 2 columns over full height;
            // with correction off the edge image is an unfiltered copy.
            Rectangle tmpTemplateRect = new Rectangle(0, 0, m_config.templatesize + 2, image2original.height);
            clsBMP image2edge = new clsBMP(image2original);

            // correct axial rotation
            if (m_config.correctAxialRot)
            {
                int offset = image2edge.calcShift2Center(lastOffset, 5 + image2edge.height / 180, image2edge.height / 4, m_config.startangle);

                m_config.WriteToLogfile(offset.ToString() + ";");

                // A jump larger than 1 + height/180 is refused: height 1800 gives limit 11, so
                // last 0 and measured 30 apply 0 and move lastOffset to 1.
                if (Math.Abs(offset - lastOffset) > (1 + image2edge.height / 180))
                {
                    int temp = offset;
                    offset = lastOffset;
                    lastOffset += Math.Sign(temp - lastOffset);
                }
                else { lastOffset = offset; }

                m_config.WriteToLogfile(offset.ToString() + ";");

                // Integer arithmetic: offset 90 on height 1800 gives 1800.
                m_angleArray[fileindex] = offset * 36000 / image2edge.height;
                // The distance is read from the image's own name, as InitializeTemplate does.
                m_distArray[fileindex] = (float)clsNum.ToDbl(m_filelist[fileindex].Name.Split("_.".ToCharArray())[1]);

                // The edge image is copied again after the shift so that it matches the corrected
                // original.
                image2original.Shift(offset, m_config.startangle);
                image2edge = new clsBMP(image2original);

                image2edge.MedianFilter(1, tmpTemplateRect);
                image2edge.NonMaxSuppression(tmpTemplateRect, true, true);
            }

            m_queueimages.Produce(new clsPPInputImageObject(image2original, image2edge));

            while (m_queueimages.Length > 3 && !cancellationToken.IsCancellationRequested) { Thread.Sleep(1); }
        }
    }

    /// <summary>
    /// Runs one matching pass per file after the first, then keeps the writer alive until pending
    /// segments are saved.
    /// </summary>
    public void MatchingJob(CancellationToken cancellationToken)
    {
        int progressCounter = 1;
        int tavg = 0;
        int tend = 0;
        Stopwatch sw = new Stopwatch();
        clsPPMatchingArray matchingArray = new clsPPMatchingArray(m_config);

        for (int fileindex = 1; fileindex < m_numberOfFiles; fileindex++)
        {
            cancellationToken.ThrowIfCancellationRequested();

            SetProgress(1);
            // Percentage of files: with five files the second pass shows 50.
            SetFormText((100 * progressCounter / (m_numberOfFiles - 1)).ToString() + "% WinCan Scan Explorer Post Process");
            m_config.WriteToLogfile(m_filelist[fileindex].Name + ";");

            if (m_config.consoleoutput) Console.WriteLine("\n\n" + m_filelist[fileindex].Name);

            sw.Reset();
            sw.Start();

            // The first pass uses the search image from InitializeFirstSearchImage, so tend stays
            // 0 in its log entry.
            if (progressCounter != 1)
            {
                tend = InitializeSearchImage();
            }
            m_config.WriteToLogfile(tend.ToString() + ";");

            InitializeTemplate(m_filelist[fileindex]);
            // Counted before the quality and time figures, so their divisor is never zero.
            m_count++;

            matchingArray.CalculateTemplates(m_searchzone);
            matchingArray.Match();
            PointF[,] flowField = matchingArray.CalculateOpticalFlowfield(m_count);
            // The SS queue is passed to ConnectStripes; no other code here produces into it.
            matchingArray.ConnectStripes(flowField, ref m_queueSS);

            double sw_total = sw.ElapsedMilliseconds;
            if (m_config.consoleoutput) Console.WriteLine("Total Time:              {0,4}ms", (int)sw_total);
            m_config.WriteToLogfile(((int)sw_total).ToString() + "\n");
            tavg += (int)sw_total;

            // Integer average times remaining files, in seconds: 3000 ms over 3 files with 10
            // files gives 7.
            UpdateTime(TimeSpan.FromSeconds(((tavg / m_count) * (m_numberOfFiles - m_count) / 1000)).ToString());
            UpdateQuality((m_config.correctMatching * 100 / (m_count * m_config.numberofTemplates)).ToString() + "%");

            progressCounter++;

            if (m_exit) break;
        }

        // Waits until the queue is empty and no write is in progress before cancelling the writer.
        // If no SS file was ever produced, or the run is cancelled, it does not wait.
        while ((!m_killSSwriteJob || m_queueSS.Length != 0) && matchingArray.atleastoneSSfile && !cancellationToken.IsCancellationRequested) { Thread.Sleep(1); }
        // Ending the writer lets OpenFolder's wait on the matching task finish only after segments
        // are written.
        m_SSwriteCts.Cancel();
    }

    /// <summary>
    /// Abort path: cancels all three jobs and waits while any of them still runs, then deletes
    /// partial segments and logs the abort, so that no job writes after it.
    /// </summary>
    public void FormClosedEvent()
    {
        if (m_SSwriteTask != null)
        {
            m_SSwriteCts.Cancel();
        }
        if (m_preprocessingTask != null)
        {
            m_preprocessingCts.Cancel();
        }
        if (m_matchingTask != null)
        {
            m_matchingCts.Cancel();
        }

        if (m_SSwriteTask != null && m_preprocessingTask != null && m_SSwriteTask != null)
        {
            while (m_matchingTask.Status.Equals(TaskStatus.Running) ||
                   m_preprocessingTask.Status.Equals(TaskStatus.Running) || m_SSwriteTask.Status.Equals(TaskStatus.Running))
            {
                Thread.Sleep(1);
            }
        }

        // Only partial tempSS segments are removed; newSS files from a confirmed finish are kept.
        DirectoryInfo dir = new DirectoryInfo(m_config.path);
        {
            foreach (FileInfo f in dir.GetFiles("tempSS*.*"))
            {
                f.Delete();
            }
        }

        m_config.WriteToLogfile("PostProcess aborted!!");
        m_config.logfile.Flush();

        m_exit = true;
    }

    /// <summary>
    /// Loads file 0, records the start distance, builds the search zones from image size and
    /// config, and seeds the output with this image.
    /// </summary>
    private int InitializeFirstSearchImage(FileInfo f)
    {
        Stopwatch sw = new Stopwatch();
        sw.Start();

        clsPPImages.createImage1original(f.FullName);
        clsPPImages.m_image1original.RGBtoYUV();

        // A name like SA_001200.jpg splits on underscores and dots to give 1200.
        m_config.distMMbegin = (float)clsNum.ToDbl(f.Name.Split("_.".ToCharArray())[1]);

        m_searchzone = new clsPPSearchzone(clsPPImages.m_image1original.width, clsPPImages.m_image1original.height);
        m_searchzone.AutoSearchZone(m_config.startangle, m_config.waterwidth);
        // With searchheight 60, templatesize 20 and height 600 this zone starts at row 20, is 21
        // wide and 560 high; its bands above and below become restricted.
        m_searchzone.AddSearchzone(new Rectangle(1, (m_config.searchheight - m_config.templatesize) / 2, m_config.templatesize + 1, (clsPPImages.m_image1original.height - ((m_config.searchheight + m_config.templatesize) / 2))));

        // Room for SSwidth plus four image widths: SSwidth 2000 and width 800 give 5200.
        clsPPImages.createOutput(m_config.SSwidth + 4 * clsPPImages.m_image1original.width, clsPPImages.m_image1original.height);

        // Remove black bar at the image start
        clsPPImages.m_output.FillImage(clsPPImages.m_image1original, new Rectangle(m_config.overlap / 2, 0, clsPPImages.m_image1original.width - (m_config.overlap / 2), clsPPImages.m_image1original.height));

        // actualwidth marks the right end of filled output: width 800 and overlap 100 give 750.
        m_config.actualwidth = clsPPImages.m_image1original.width - (m_config.overlap / 2);
        clsPPImages.createImage1original(clsPPImages.m_output, new Rectangle(0, 0, m_config.actualwidth, clsPPImages.m_output.height));

        double first_total = sw.ElapsedMilliseconds;
        if (m_config.consoleoutput) Console.WriteLine("Init SearchImage:        {0,4}ms", (int)first_total);
        return (int)first_total;
    }
    private int InitializeSearchImage()
    {
        Stopwatch sw = new Stopwatch();
        sw.Start();

        // The search image is the last template-width columns ending at actualwidth: actualwidth
        // 1500 and width 800 take columns 700 to 1499.
        clsPPImages.createImage1original(clsPPImages.m_output, new Rectangle(m_config.actualwidth - clsPPImages.m_image2original.width, 0, clsPPImages.m_image2original.width, clsPPImages.m_output.height));
        double first_total = sw.ElapsedMilliseconds;
        if (m_config.consoleoutput) Console.WriteLine("Init SearchImage:        {0,4}ms", (int)first_total);
        return (int)first_total;
    }

    private void InitializeTemplate(FileInfo f)
    {
        Stopwatch sw = new Stopwatch();
        sw.Start();

        m_config.distMM = (float)clsNum.ToDbl(f.Name.Split("_.".ToCharArray())[1]);
        UpdateFilename(f.Name);

        // Blocks until PreprocessingJob has produced the prepared pair for this file.
        clsPPInputImageObject iio = (clsPPInputImageObject)m_queueimages.Consume(m_matchingCts.Token);

        clsPPImages.createImage2original(iio.m_Image2original);
        clsPPImages.createImage2edge(iio.m_Image2edge);

        double second_total = sw.ElapsedMilliseconds;
        if (m_config.consoleoutput) Console.WriteLine("Init TemplateImage:      {0,4}ms", (int)second_total);
        m_config.WriteToLogfile(((int)second_total).ToString() + ";");
    }

    /// <summary>
    /// True if any visible top-level window's title begins with the prefix in the code.
    /// </summary>
    public bool ScanExplorerWindowIsVisible()
    {
        cEnumWindows enumWindows = new cEnumWindows();
        enumWindows.GetWindows();

        foreach (cEnumWindowsItem item in enumWindows.Items)
        {
            if (item.Visible && item.Text.StartsWith("ScanExplorer"))
            {
                return true;
            }
        }
        return false;
    }
}
