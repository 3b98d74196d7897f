/*
 * Parses the post-processing settings from a positional string array, opens the CSV log file in
 * the given path and writes a settings header, then fills the remaining tuning values with fixed
 * defaults. One instance is passed to each cPPMatching and to clsPPImages.SaveSSImage. Both read
 * thresholds from it, and SaveSSImage also advances its file number and start distance, so it
 * holds shared run state as well as configuration.
 */
using System;
using System.IO;
using System.Windows;
using TORLATIX.Core;


namespace TORLATIX.ScanExplorer.PostProcess
{
    public class clsPPConfigParams
    {
        int m_templatesize;
        public int templatesize
        {
            get { return m_templatesize; }
        }
        int m_numberofTemplates;
        public int numberofTemplates
        {
            get { return m_numberofTemplates; }
        }
        int m_searchheight;
        public int searchheight
        {
            get { return m_searchheight; }
        }
        int m_searchwidth;
        public int searchwidth
        {
            get { return m_searchwidth; }
        }
        int m_space;
        public int space
        {
            get { return m_space; }
        }
        int m_overlap;
        public int overlap
        {
            get { return m_overlap; }
            set { m_overlap = value; }
        }
        int m_compression;
        public int compression
        {
            get { return m_compression; }
        }
        int m_filenumber;
        public int filenumber
        {
            get { return m_filenumber; }
            set { m_filenumber = value; }
        }
        int m_correctMatching;
        public int correctMatching
        {
            get { return m_correctMatching; }
            set { m_correctMatching = value; }
        }
        int m_actualwidth;
        public int actualwidth
        {
            get { return m_actualwidth; }
            set { m_actualwidth = value; }
        }
        int m_deviationglobal;
        public int deviationglobal
        { 
            get { return m_deviationglobal; }
        }
        int m_deviationlocal;
        public int deviationlocal
        {
            get { return m_deviationlocal; }
        }
        float m_distMM;
        public float distMM
        {
            get { return m_distMM; }
            set { m_distMM = value; }
        }
        float m_distMMbegin;
        public float distMMbegin
        {
            get { return m_distMMbegin; }
            set { m_distMMbegin = value; }
        }
        float m_distMMend;
        public float distMMend
        {
            get { return m_distMMend; }
            set { m_distMMend = value; }
        }
        float m_PixelPerMM;
        public float pixelPerMM 
        {
            get { return m_PixelPerMM; }
        }
        bool m_notranslation;
        public bool notranslation
        {
            get { return m_notranslation; }
            set { m_notranslation = value; }
        }
        float m_probability;
        public float probability
        {
            get { return m_probability; }
        }
        float m_waterwidth;
        public float waterwidth
        {
            get { return m_waterwidth; }
        }
        bool m_sharpen;
        public bool sharpen
        {
           get{ return m_sharpen; }
            set{ m_sharpen = value; }
        }
        bool m_correctAxialRot;
        public bool correctAxialRot
        {
            get { return m_correctAxialRot; }
            set { m_correctAxialRot = value; }
        }
        int m_SSwidth;
        public int SSwidth
        {
            get { return m_SSwidth; }
        }
        int m_startangle;
        public int startangle
        {
            get { return m_startangle; }
        }
        string m_path;
        public string path
        {
            get { return m_path; }
        }
        bool m_writeLogFiles;
        public bool writeLogFiles
        {
            get { return m_writeLogFiles; }
        }
        StreamWriter m_logfile;
        public StreamWriter logfile
        {
            get { return m_logfile; }
        }
        bool m_consoleoutput;
        public bool consoleoutput
        {
            get { return m_consoleoutput; }
        }
        string m_language;
        public string language { get { return m_language; } }


        public clsPPConfigParams(string[] parameters)
        {
            // Positions 0 to 4 are path, half overlap, pixels per mm, JPEG compression and side
            // scan width; with fewer than five entries they keep their default null or zero.
            if (parameters.Length >= 5)
            {
                m_path = parameters[0];
                // The stored overlap is twice the given value: "30" gives 60, and the search width
                // set below then becomes 80.
                m_overlap = 2 * clsNum.ToInt(parameters[1]);
                // Read as a double and narrowed to float.
                m_PixelPerMM = (float)clsNum.ToDbl(parameters[2]);
                m_compression = clsNum.ToInt(parameters[3]);
                m_SSwidth = clsNum.ToInt(parameters[4]);
            }
            if (parameters.Length >= 8)
            {
                m_startangle = clsNum.ToInt(parameters[5]);
                m_waterwidth = (float)clsNum.ToDbl(parameters[6]);
                // Any nonzero integer turns sharpening on, so "1" or "2" enable it and "0"
                // disables it.
                m_sharpen = Convert.ToBoolean(clsNum.ToInt(parameters[7]));
            }
            // The branches give three cases. Nine or more entries set the language and leave the
            // axial rotation flag at its default false. Exactly eight keep positions 5 to 7 but
            // fall back to the default language. Fewer than eight also take the default start
            // angle, water width and no sharpening.
            if (parameters.Length >= 9)
            {
                // Surrounding whitespace is trimmed from the language code.
                m_language = parameters[8].Trim();
            }
            else
            {
                if (parameters.Length < 8)
                {
                    m_startangle = 6;
                    m_waterwidth = 1.5f;
                    m_sharpen = false;
                }
                m_correctAxialRot = false;
                m_language = "SUISSE_GE";
            }

            bool openfile = false;
            // Tries again each time the error box is answered with Retry. Cancel gives up: the log
            // then goes to StreamWriter.Null, which the caller takes as a failed start.
            while (!openfile)
            {
                try
                {
                    // The path is joined with a single backslash, and this constructor replaces
                    // any existing log file of the same name.
                    m_logfile = new StreamWriter(m_path + "\\PostProcessLogfile.csv");
                    openfile = true;
                }
                catch (Exception e)
                {
                    if (System.Windows.Forms.MessageBox.Show("The log file can't be created.\nException: " + e.Message, "Post Process",
                        System.Windows.Forms.MessageBoxButtons.RetryCancel, System.Windows.Forms.MessageBoxIcon.Error,
                        System.Windows.Forms.MessageBoxDefaultButton.Button1) == System.Windows.Forms.DialogResult.Cancel)
                    {
                        m_logfile = StreamWriter.Null;
                        break;
                    }
                }
            }
            // Settings block written as key;value rows. Float values use the current culture, so
            // the decimal separator may be a comma. With StreamWriter.Null these writes are
            // dropped.
            m_logfile.WriteLine("Path;" + m_path);
            m_logfile.WriteLine("Overlap;" + m_overlap.ToString());
            m_logfile.WriteLine("Pixel per mm;" + m_PixelPerMM.ToString());
            m_logfile.WriteLine("Compression;" + m_compression.ToString());
            m_logfile.WriteLine("Sidescanwidth;" + m_SSwidth.ToString());
            m_logfile.WriteLine("Startangle;" + m_startangle.ToString());
            m_logfile.WriteLine("Waterwidth;" + m_waterwidth.ToString());
            m_logfile.WriteLine();
            // Column header for the per-image timing rows written later, which have to follow this
            // column order.
            m_logfile.WriteLine("Right Image;InitializeSearchImage [ms];InitializeTemplate [ms];CalcTemplates [ms];Matching [ms];Nr of correct Matches;Overlap [Pixel];CalcOpticalFlow [ms];Interpolation [ms];Total [ms]");


            // Template size, template count, search height and spacing have no setters, so these
            // defaults are fixed for the run.
            m_templatesize = 12;//default
            m_numberofTemplates = 30; //default
            m_searchheight = 36; //default
            // The search area is 20 pixels wider than the doubled overlap, so it depends on
            // parameters[1] having been read first.
            m_searchwidth = m_overlap + 20; //default   
            m_space = 10; //default
            // Logging flags are off and cannot be turned on, because their properties are
            // read-only.
            m_writeLogFiles = false;
            m_consoleoutput = false;
            // Run state that starts at zero and is changed from outside through setters, for
            // instance filenumber and distMMbegin by SaveSSImage.
            m_actualwidth = 0;
            m_distMMbegin = 0;
            m_distMMend = 0;
            m_filenumber = 0;
            m_correctMatching = 0;
            m_distMM = 0;
            m_notranslation = false;
            // Minimum match probability, plus the global and local deviations in pixels, that
            // IsInlier applies to each match.
            m_probability = 0.9f;
            m_deviationglobal = 15;
            m_deviationlocal = 5;
        }



        /// <summary>
        /// Writes the text as it is, without a line break, so the caller supplies semicolons and
        /// newlines. Nothing here flushes or closes the writer.
        /// </summary>
        public void WriteToLogfile(string text)
        {
            m_logfile.Write(text);
        }
    }
}
