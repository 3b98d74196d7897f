/*
 * These tests run clsPostProcess end to end on scan folders that clsScanFolder builds from one
 * known picture. The stitched segments, tagged front views and log are then checked against that
 * picture. Each Fact makes its own temporary folder. Processing runs through clsScanFolder.Run,
 * which wires stub handlers and calls OpenFolder on a separate thread. The window tests drive
 * frmPostProcess and open forms directly.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TORLATIX.ScanExplorer.PostProcess;
using Xunit;

public class clsPostProcessTest
{
    [Fact]
    public void StartStitchesTheStripsIntoSegmentsLogsAndTagsFrontViews()
    {
        // The picture is 90 * 12 + 30 = 1110 columns wide. With 15 columns cut at each end, 1080
        // columns are left to stitch.
        clsScanFolder folder = new clsScanFolder(12, 1200);
        folder.AddFrontview("FV_500_1_2_3.jpg");
        // The sixth field, 777, is replaced by the angle 0 in the tagged name. Names with only one
        // number field, like FV_300_1, get the angle appended.
        folder.AddFrontview("FV_200_1_2_3_777.jpg");
        folder.AddFrontview("FV_700_1_2_3_777_x.jpg");
        folder.AddFrontview("FV_300_1.jpg");
        clsPostProcess postProcess = new clsPostProcess(new[] { folder.scan + ";15;1;10;400" });

        folder.Run(postProcess);

        // The 1080 columns are cut into 400-column segments, 0-400, 400-800 and 800-1080. Each
        // name carries the start, end and width, so the last one is 280 wide.
        Assert.Equal(new[] { "newSS0000_000000_000400_0400.jpg", "newSS0001_000400_000800_0400.jpg", "newSS0002_000800_001080_0280.jpg" }, folder.Files(folder.scan, "*SS*"));
        Assert.All(folder.CompareWithPicture(), shift => Assert.Equal(Point.Empty, shift));
        Assert.Equal(new[] { "tmpFV_200_1_2_3_0.jpg", "tmpFV_300_1_0.jpg", "tmpFV_500_1_2_3_0.jpg", "tmpFV_700_1_2_3_0_x.jpg" }, folder.Files(folder.frontview, "tmp*"));
        string[] log = folder.Log();
        // Twelve strips give 11 neighbouring pairs, and each pair has one 10-field row.
        Assert.Equal(11, log.Count(line => line.StartsWith("SA_") && line.Split(';').Length == 10));
        Assert.StartsWith("Right Image;", log[8]);
        // The summary rows start at row 20, and row 23 holds the quality, which must be at least
        // 90.
        Assert.Equal(new[] { "Total Time [sec]", "Distance [m]", "Speed [m/min]", "Quality [%]" }, log.Skip(20).Select(line => line.Split(';')[0]));
        Assert.True(int.Parse(log[23].Split(';')[1]) >= 90, log[23]);
        Assert.True(postProcess.exit);

        // A second Start on the same folder writes the segments and the tagged copies again.
        folder.Run(new clsPostProcess(new[] { folder.scan + ";15;1;10;400" }));
        // Three files means the second run overwrites the segments rather than adding new ones.
        Assert.Equal(3, folder.Files(folder.scan, "newSS*").Length);

        // Under uneven lighting every strip, not only the first, is evened out.
        clsScanFolder vignetted = new clsScanFolder(6, 600, 0, false, 35);
        // Six strips of 600 rows with vignette 35 shift strip edges by up to 35 levels. A mean
        // difference below 30 shows that all strips were corrected.
        vignetted.Run(new clsPostProcess(new[] { vignetted.scan + ";15;1;10;400" }));
        float difference = vignetted.Difference();
        Assert.True(difference < 30, difference.ToString());
    }

    [Fact]
    public void SharpenMakesTheSegmentsSharper()
    {
        clsScanFolder folder = new clsScanFolder(4, 600);
        // The eighth field switches sharpening, 0 here and 1 on the second run, which overwrites
        // the same segment files.
        folder.Run(new clsPostProcess(new[] { folder.scan + ";15;1;10;400;6;1.5;0" }));
        float plain = folder.Sharpness();

        folder.Run(new clsPostProcess(new[] { folder.scan + ";15;1;10;400;6;1.5;1" }));

        Assert.True(folder.Sharpness() > 1.3 * plain);
    }

    [Fact]
    public void CorrectAxialRotationUndoesTheRollAndTagsFrontViewsWithTheAngle()
    {
        // Strip k is rolled k rows, and mirrored rows keep every column symmetric about the
        // middle.
        clsScanFolder folder = new clsScanFolder(6, 720, 1, true);
        // Distance 270 is SA_270, strip 3, so this front view takes that strip's angle: 3 / 720 *
        // 36000 = 150 hundredths.
        folder.AddFrontview("FV_270_1_2_3.jpg");
        // A segment length of 2000 exceeds the 540 stitched columns, so a single segment is
        // written.
        clsPostProcess postProcess = new clsPostProcess(new[] { folder.scan + ";15;1;10;2000" });
        postProcess.config.correctAxialRot = true;

        folder.Run(postProcess);

        // Strip 3 was rolled down by 3 of 720 rows, so it is rolled back by -150 hundredths of a degree.
        Assert.Equal(new[] { "tmpFV_270_1_2_3_-150.jpg" }, folder.Files(folder.frontview, "tmp*"));
        Assert.All(folder.CompareWithPicture(), shift => Assert.Equal(Point.Empty, shift));
    }

    [Fact]
    public void WrongParametersLeaveTheProcessUninitialisedAndReadyToExit()
    {
        string folder = new clsScanFolder(0, 10).scan;
        // An overlap of 0 and a list of only four fields are both rejected in the constructor.
        clsPostProcess zeroOverlap = new clsPostProcess(new[] { folder + ";0;1;10;400" });
        clsPostProcess fourFields = new clsPostProcess(new[] { folder + ";15;1;10" });

        Assert.False(zeroOverlap.initDone);
        Assert.True(zeroOverlap.exit);
        Assert.False(fourFields.initDone);
        Assert.True(fourFields.exit);
        Assert.Null(fourFields.config);

        // A missing folder: the log file's error box is answered with Cancel, and nothing starts.
        // A second box would come from a retry; the folder is then made, so the retry succeeds.
        string missing = Path.Combine(folder, "missing");
        int boxes = 0;
        // A Windows Forms timer ticks on this thread's message loop, which the modal error box
        // keeps pumping. This lets the box be answered from the same thread.
        Timer answer = new Timer { Interval = 200 };
        answer.Tick += (sender, e) =>
        {
            foreach (Form box in Application.OpenForms.Cast<Form>().ToArray())
            {
                if (++boxes > 1) Directory.CreateDirectory(missing);
                box.DialogResult = DialogResult.Cancel;
            }
        };
        answer.Start();
        clsPostProcess noLog = new clsPostProcess(new[] { missing + ";15;1;10;400" });
        answer.Stop();

        // Exactly one box means Cancel gave up without retrying.
        Assert.Equal(1, boxes);
        Assert.False(noLog.initDone);
        Assert.True(noLog.exit);
    }

    [Fact]
    public void FewerThanTwoStripsReportsNotEnoughAndExits()
    {
        clsScanFolder folder = new clsScanFolder(1, 100);
        clsPostProcess postProcess = new clsPostProcess(new[] { folder.scan + ";15;1;10;400" });

        folder.Run(postProcess);

        // With a single strip there is no pair to stitch, so NotEnoughSA is raised once and
        // nothing is written.
        Assert.Equal(1, folder.notEnoughCalls);
        Assert.True(postProcess.exit);
        Assert.Empty(folder.Files(folder.scan, "*SS*"));
    }

    [Fact]
    public void QuitBeforeStartLogsTheAbort()
    {
        clsScanFolder folder = new clsScanFolder(0, 10);
        clsPostProcess postProcess = new clsPostProcess(new[] { folder.scan + ";15;1;10;400" });

        postProcess.FormClosedEvent();

        Assert.True(postProcess.exit);
        // Closing before OpenFolder still writes the abort line as the log's last row.
        Assert.Equal("PostProcess aborted!!", folder.Log().Last());
    }

    [Fact]
    public void QuitDuringARunStopsTheJobsAndDeletesThePartialSegments()
    {
        // Twenty-four strips at 200-column segments give enough work that the twelfth DoEvents
        // call comes mid-run.
        clsScanFolder folder = new clsScanFolder(24, 480);
        clsPostProcess postProcess = new clsPostProcess(new[] { folder.scan + ";15;1;10;200" });

        // The form answers Yes to the quit question from within DoEvents.
        folder.Run(postProcess, call => { if (call == 12) postProcess.FormClosedEvent(); });

        Assert.True(postProcess.exit);
        Assert.Empty(folder.Files(folder.scan, "*SS*"));
        Assert.EndsWith("PostProcess aborted!!", folder.Log().Last());
    }

    [Fact]
    public void TheWindowIsTranslatedIntoTheLanguageOfTheArguments()
    {
        frmPostProcess german = NewForm();
        // With no ninth field the window falls back to German, while ENGLISH in the ninth field
        // switches it.
        german.Initialize(new clsPostProcess(new[] { new clsScanFolder(0, 10).scan + ";15;1;10;400" }));
        frmPostProcess english = NewForm();
        english.Initialize(new clsPostProcess(new[] { new clsScanFolder(0, 10).scan + ";15;1;10;400;6;1.5;0;ENGLISH" }));

        Assert.Equal("Verbleibende Zeit:", german.Controls.Find("lblTime", true)[0].Text);
        Assert.Equal("Falsche Parameter: '", german.Controls.Find("strWrongParams", true)[0].Text);
        Assert.Equal("Time remaining:", english.Controls.Find("lblTime", true)[0].Text);
    }

    /// <summary>
    /// The form reads the Languages folder beside the executable, which here is the test host's;
    /// the form is pointed at the copy beside the tests instead.
    /// </summary>
    private static frmPostProcess NewForm()
    {
        frmPostProcess form = new frmPostProcess();
        // The field is looked up by name, so renaming m_Translator would make GetField return null
        // and SetValue throw.
        typeof(frmPostProcess).GetField("m_Translator", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, new TORLATIX.Core.clsTranslation(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Languages"), "WinCan8ScanExplorer"));
        return form;
    }

    [Fact]
    public void TheWindowCheckSeesOnlyShownWindowsWithThePrefix()
    {
        // An empty argument list is enough here, since only the window check is used.
        clsPostProcess postProcess = new clsPostProcess(new string[0]);
        Form other = new Form { Text = "Another window" };
        Form window = new Form { Text = "ScanExplorer - pipe 7" };
        other.Show();
        // A shown window whose title lacks the ScanExplorer prefix does not count.
        Assert.False(WaitFor(postProcess, false));

        window.Show();
        Assert.True(WaitFor(postProcess, true));
        // Hiding the prefixed window makes the check false again, so only visible windows count.
        window.Hide();
        Assert.False(WaitFor(postProcess, false));
        other.Close();
        window.Close();
    }

    private static bool WaitFor(clsPostProcess postProcess, bool expected)
    {
        // The loop polls up to 50 times at 100 ms, about five seconds, and pumps messages so Show
        // and Hide take effect. It returns the last reading, whether or not it matched.
        for (int i = 0; i < 50 && postProcess.ScanExplorerWindowIsVisible() != expected; i++)
        {
            Application.DoEvents();
            System.Threading.Thread.Sleep(100);
        }
        return postProcess.ScanExplorerWindowIsVisible();
    }
}
