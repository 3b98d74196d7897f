/*
 * Aligns each new scan stripe (image 2) with the previous one (image 1), corrects its brightness
 * and blends it into a growing output image. CalculateTemplates picks well-spaced rows of image 2,
 * scored on its edge image, as templates. Match then finds each template inside a search area near
 * the right edge of image 1. CalculateOpticalFlowfield rejects outliers, interpolates a
 * translation for every row, adjusts brightness and builds a per-pixel position map that
 * ConnectStripes blends with, queuing a finished region once enough width has built up. The images
 * are shared through static clsPPImages fields, and values such as overlap and actualwidth carry
 * between stripes in the config.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Collections;
using TORLATIX.ScanEx.Base;

namespace TORLATIX.ScanExplorer.PostProcess
{
    class clsPPMatchingArray
    {
        /// <summary>
        /// One verified match: its translation vector, the template row it was measured at, and the
        /// per-channel brightness difference between the matched squares.
        /// </summary>
        struct tvec
        {
            public Point vec;
            public int yPos;
            public float[] brightnessdiff;
        }

        private clsPPConfigParams m_config;
        /// <summary>
        /// One matcher per template. After CalculateTemplates the index order follows the sorted
        /// template rows, which VerifyMatching's neighbour checks and the interpolations rely on.
        /// </summary>
        private cPPMatching[] m_match;
        /// <summary>
        /// Set true once ConnectStripes has queued an output region; nothing in this class sets it
        /// back to false.
        /// </summary>
        private bool m_atleastoneSSfile;
        // The last accepted column anchors of the brightness correction, kept for the next stripe.
        private float[,,] m_aio2;
        public bool atleastoneSSfile
        {
            get { return m_atleastoneSSfile; }
        }

        /// <summary>
        /// Creates all numberofTemplates matchers up front; each call of CalculateTemplates reuses
        /// them for the current stripe.
        /// </summary>
        public clsPPMatchingArray(clsPPConfigParams config)
        {
            m_config = config;
            m_match = new cPPMatching[m_config.numberofTemplates];
            for (int i = 0; i < m_match.Length; i++)
            {
                m_match[i] = new cPPMatching(m_config);
            }
        }

       
        /// <summary>
        /// Must run before Match. It scores rows of image 2's edge image, picks the template rows
        /// and gives each matcher a square template at column 1 of image 2 plus a search area near
        /// the right edge of image 1.
        /// </summary>
        public void CalculateTemplates(clsPPSearchzone searchzone)
        {                       
            Stopwatch sw = new Stopwatch();
            sw.Start();                       

            // One score per possible template start row, so a template starting at any index still
            // fits inside the image height.
            float[] array = new float[clsPPImages.m_image2original.height - m_config.templatesize];
            foreach (Rectangle rect in searchzone.searchzone.Values)
            {
                // All search-zone rectangles work on the same score array, which GetBestTemplates
                // reads once every zone has been handled.
                clsPPImages.m_image2edge.GetMostEdgeRectangle(ref array, m_config.templatesize, rect);
            }
            float[,] max = GetBestTemplates(ref array);
            
            for (int i = 0; i < m_config.numberofTemplates; i++)
            {
                // Row 0 of max holds the chosen start rows; a slot left at 0 by GetBestTemplates
                // yields a template at row 0, which VerifyMatching later discards.
                m_match[i].CreateTemplate(1, (int)max[0, i], m_config.templatesize, m_config.templatesize);
                // The search area ends one column before image 1's right edge and is centred
                // vertically on the template, with clsMath.Clamp bounding its top to 0 through
                // height - searchheight. Example: template row 100, searchheight 60, templatesize
                // 20 give top 100 - 20 = 80.
                m_match[i].CreateSearcharea(
                    clsPPImages.m_image1original.width - m_config.searchwidth - 1, 
                    clsMath.Clamp(m_match[i].template.Y - (m_config.searchheight - m_config.templatesize) / 2, 0, clsPPImages.m_image1original.height - m_config.searchheight),
                    m_config.searchwidth, 
                    m_config.searchheight
                );
            }
                       
            
            double time = sw.ElapsedMilliseconds;            
            if (m_config.consoleoutput)
            {
                Console.WriteLine("Time for Templates:      {0,4}ms", (int)(time));
            }
            // Each log entry ends with a semicolon, so successive calls build one line of
            // semicolon-separated fields.
            m_config.WriteToLogfile(((int)time).ToString() + ";");            
        }

        /// <summary>
        /// Returns a 2 x numberofTemplates array: row 0 holds the chosen start rows, row 1 their
        /// scores. Candidates are taken from the end of the score-sorted list downward and accepted
        /// only if they keep templatesize + space clear of every slot.
        /// </summary>
        private float[,] GetBestTemplates(ref float[] array)
        {
            float[,] values = new float[2, array.Length];
            float[,] templates = new float[2, m_config.numberofTemplates];
            // Minimum spacing between start rows. Example: templatesize 20 and space 10 give 30;
            // with row 100 taken, candidate 120 (inside 100..130) and 75 (75 + 30 = 105 falls
            // inside) are refused, while 69 is accepted.
            int valuerange = m_config.templatesize + m_config.space;
            int i, k;
            for (i = 0; i < array.Length; i++)
            {
                values[0, i] = i;
                values[1, i] = array[i];
            }
            // The pairs are sorted on their score row, keeping each row index next to its score.
            clsMath.Combsort(ref values, array.Length, 1);

            // The walk stops before index 0, so the entry there is never considered; it also ends
            // early once every slot is filled.
            i = array.Length - 1;
            int j = 0;
            while (i > 0 && j < m_config.numberofTemplates)
            {
                bool b = true;
                for (k = 0; k < m_config.numberofTemplates; k++)
                {
                    // Unfilled slots still hold row 0, and until the last slot is filled at least
                    // one is unfilled, so rows 0 through valuerange are never chosen.
                    if ((values[0, i] >= templates[0, k] && values[0, i] <= templates[0, k] + valuerange) || (values[0, i] + valuerange >= templates[0, k] && values[0, i] + valuerange <= templates[0, k] + valuerange))
                    {
                        b = false;
                    }
                }
                if (b)
                {
                    templates[0, j] = values[0, i];
                    templates[1, j] = values[1, i];
                    j++;
                }
                i--;
            }
            // Ordering the chosen templates by start row gives the matchers their row order, which
            // the interpolations need.
            clsMath.Combsort(ref templates, m_config.numberofTemplates, 0);

            return templates;
        }

        
        /// <summary>
        /// Must follow CalculateTemplates. Correlates each template against its search area in
        /// image 1, stores the best position and probability in the matcher, and turns the position
        /// into a translation vector.
        /// </summary>
        public void Match()
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            int lastx = -1;
            // A window of the last five match offsets inside the search area, with -1 meaning none
            // yet; it is turned into the x hint passed to FCorrelateFast.
            int[] previousresults = new int[5];
            for (int j = 0; j < previousresults.Length; j++)
            {
                previousresults[j] = -1;
            }
            for (int i = 0; i < m_config.numberofTemplates; i++)
            {
                for (int j = previousresults.Length - 1; j > 0; j--)
                {
                    previousresults[j] = previousresults[j - 1];
                }
                previousresults[0] = lastx;
                
                // Combsort gets a copy, so the window keeps its newest-first order whatever
                // Combsort does to its argument; one is subtracted from its result to form the
                // hint.
                lastx = clsMath.Combsort((int[])previousresults.Clone()) - 1; 
                // The template pixels are cut from image 2 as a new bitmap and searched for within
                // image 1's search area; the match score is written into the matcher's
                // m_probability.
                m_match[i].searchresult = clsPPImages.m_image1original.FCorrelateFast(new clsBMP(clsPPImages.m_image2original, m_match[i].template), m_match[i].searcharea, ref m_match[i].m_probability, lastx); 
                // X is measured from the column where the overlap begins in image 1 and Y from the
                // template row. Example: width 1000 and overlap 50 give base 951, so a match at
                // (955, 104) for a template at row 100 yields (4, 4).
                m_match[i].CreateTranslationvector(
                    m_match[i].searchresult.X - (clsPPImages.m_image1original.width - m_config.overlap + 1),
                    m_match[i].searchresult.Y - (m_match[i].template.Y)
                );
                // Stores the match position relative to the search area's left edge; it enters the
                // window for the next template.
                lastx = m_match[i].searchresult.X - m_match[i].searcharea.X;
            }
            double time = sw.ElapsedMilliseconds;
            if (m_config.consoleoutput)
            {
                Console.WriteLine("Time for Matching:       {0,4}ms", (int)(time));
            }
            m_config.WriteToLogfile(((int)time).ToString() + ";");
        }

        /// <summary>
        /// Blends image 2 into the output using the flow field, then checks whether the output is
        /// close to full. If so, it either enlarges the output or queues its left part as a
        /// finished image and shifts the rest to the left edge.
        /// </summary>
        public void ConnectStripes(PointF[,] translation, ref clsPPObjectQueue queueout)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();            
            // BlendImage returns the new used width of the output, which carries over to the next
            // stripe through the config.
            m_config.actualwidth = clsPPImages.m_output.BlendImage(clsPPImages.m_image2original, translation, m_config.overlap, m_config.notranslation, m_config.actualwidth);

            double time = sw.ElapsedMilliseconds;
            if (m_config.consoleoutput)
            {
                Console.WriteLine("Time for Interpolation:  {0,4}ms", (int)(time));
            }            
            m_config.WriteToLogfile(((int)time).ToString() + ";");


            // Runs only when fewer than one stripe width of free columns remain after the used
            // width.
            if (m_config.actualwidth > clsPPImages.m_output.width - clsPPImages.m_image2original.width)
            {
                // The end distance lies SSwidth pixels, converted to millimetres, past the current
                // start distance.
                m_config.distMMend = m_config.distMMbegin + m_config.SSwidth / m_config.pixelPerMM;
                // Scales the used width by the share of the covered distance that belongs to one
                // output image. Example: used width 3000, a span of 100 mm and a denominator of
                // 150 mm give 2000 columns.
                int screenshotheight = (int)(m_config.actualwidth * (m_config.distMMend - m_config.distMMbegin) / (m_config.distMM - m_config.distMMbegin + (clsPPImages.m_image2original.width - m_config.overlap / 2) / (m_config.pixelPerMM)));
                // When the region would reach into the last stripe width of used columns, nothing
                // is queued this time and the output grows instead.
                if (screenshotheight > (m_config.actualwidth - clsPPImages.m_image2original.width)) //don't crop, extend image!
                {
                    // The new width is screenshotheight plus two stripe widths; FillImage is given
                    // the old output so its contents carry over.
                    clsBMP newoutput = new clsBMP(screenshotheight + 2 * clsPPImages.m_image2original.width, clsPPImages.m_output.height);
                    newoutput.FillImage(clsPPImages.m_output);
                    clsPPImages.m_output = newoutput;
                }
                else
                {
                    // Queues a bitmap made from the current output, the region of its first
                    // screenshotheight columns, and the file settings for the consumer of
                    // queueout.
                    queueout.Produce(new clsPPOutputImageObject(new clsBMP(clsPPImages.m_output), new Rectangle(0, 0, screenshotheight, clsPPImages.m_output.height), m_config.SSwidth, m_config.filenumber, (int)m_config.distMMbegin, (int)m_config.distMMend, m_config.sharpen, m_config.path, m_config.compression));

                    //do not wait until act. output is written, just prepare for the next output
                    m_config.distMMbegin = m_config.distMMend;
                    m_config.filenumber++;

                    // Moves the columns after the queued region to the left edge. Example: used
                    // width 3000 and screenshotheight 2000 move columns 2000 to 2999 to 0, leaving
                    // a used width of 1000.
                    clsPPImages.m_output.CopyRegion(new Rectangle(screenshotheight, 0, m_config.actualwidth - screenshotheight, clsPPImages.m_output.height), new Point(0, 0));
                    m_config.actualwidth -= screenshotheight;
                    m_atleastoneSSfile = true;
                }
            }
        }

        /// <summary>
        /// Gathers the x match positions of all templates and returns clsMath.Combsort's value for
        /// them, which VerifyMatching passes to IsInlier as the reference.
        /// </summary>
        private int CalcMedian()
        {
            int[] resultX = new int[m_config.numberofTemplates];
            for (int i = 0; i < m_config.numberofTemplates; i++)
            {
                resultX[i] = m_match[i].searchresult.X;
            }
            return clsMath.Combsort(resultX);
        }

        /// <summary>
        /// Drops matches that fail IsInlier, then builds a tvec for each remaining one, in template
        /// order, with a brightness difference over a brightnesswidth square at the template and at
        /// its match.
        /// </summary>
        private tvec[] VerifyMatching(int brightnesswidth)
        {
            int median = CalcMedian();

            //VERIFY
            int correct = 0;
            for (int i = 0; i < m_config.numberofTemplates; i++)
            {                
                // A template at row 0 is an unfilled slot from GetBestTemplates, so its match is
                // discarded without testing.
                if (m_match[i].template.Y == 0) m_match[i].m_probability = 0;
                else if (i == 0)
                {
                    // Neighbours wrap around: the first template is compared with the last and the
                    // second, and the last with the second to last and the first.
                    if (m_match[i].IsInlier(median, m_match[m_config.numberofTemplates - 1], m_match[i + 1])) correct++;
                    else m_match[i].m_probability = 0;
                }
                else if (i == m_config.numberofTemplates - 1)
                {
                    if (m_match[i].IsInlier(median, m_match[m_config.numberofTemplates - 2], m_match[0])) correct++;
                    else m_match[i].m_probability = 0;
                }
                else if (m_match[i].IsInlier(median, m_match[i - 1], m_match[i + 1])) correct++;
                else m_match[i].m_probability = 0;
            }

            // Sized by the count of passing matches and filled by the probability threshold. The
            // two agree: IsInlier passes only matches above it, and the others were set to 0.
            tvec[] tvector = new tvec[correct];
            int j = 0;
            for (int i = 0; i < m_config.numberofTemplates; i++)
            {
                if (m_match[i].m_probability > m_config.probability)
                {
                    tvector[j].vec = m_match[i].translationvector;
                    tvector[j].yPos = m_match[i].template.Y;
                    // rect1 lies on image 2 at the template and rect2 on image 1 at the match;
                    // GetBrightnessDiff receives image 2 and the image 1 square first.
                    Rectangle rect1 = new Rectangle(m_match[i].template.X, m_match[i].template.Y, brightnesswidth, brightnesswidth);
                    Rectangle rect2 = new Rectangle(m_match[i].searchresult.X, m_match[i].searchresult.Y, brightnesswidth, brightnesswidth);
                    tvector[j].brightnessdiff = clsPPImages.m_image1original.GetBrightnessDiff(clsPPImages.m_image2original, rect2, rect1);
                    j++;
                }
            }
            // The count of accepted matches is added to a running total in the config and logged.
            m_config.correctMatching += correct;
            m_config.WriteToLogfile(correct.ToString() + ";");
            return tvector;
        }

        /// <summary>
        /// Gives every row of image 2 a translation by linear interpolation between the verified
        /// vectors. It needs at least one vector and ascending yPos; rows outside the first and
        /// last sample are filled by treating the image as cyclic.
        /// </summary>
        private PointF[] InterpolateFirstColumn(tvec[] tvector)
        {                        
            PointF[] lastline = new PointF[clsPPImages.m_image2original.height];
            for (int j = 0; j < tvector.Length - 1; j++)
            {
                int y1 = tvector[j].yPos;
                int y2 = tvector[j + 1].yPos;
                int dist = y2 - y1;
                int xsource = tvector[j].vec.X;
                // Example: vectors (4, 0) at row 100 and (8, 2) at row 140 give slopeX 0.1 and
                // slopeY 0.05, so row 120 gets X 6 and Y 1.
                float slopeX = (float)(tvector[j + 1].vec.X - xsource) / dist;
                int ysource = tvector[j].vec.Y;
                float slopeY = (float)(tvector[j + 1].vec.Y - ysource) / dist;
                int n2 = 0;
                for (int n = y1; n < y2; n++)  // this goes from 0 to dist - 1
                {
                    lastline[n].X = tvector[j].vec.X + n2 * slopeX;
                    lastline[n].Y = tvector[j].vec.Y + n2 * slopeY;
                    n2++;
                }
            }
            //INTERPOL TO FIRST                        
            int y1last = tvector[tvector.Length - 1].yPos;
            int y2last = tvector[0].yPos;
            // The wrap segment runs from the last sample past the bottom and on from row 0 to the
            // first sample, using image 1's height, so both images are expected to share a height.
            // Example: height 1000, last sample at 900 with X 2 and first at 50 with X 7 give
            // distlast 150.
            int distlast = clsPPImages.m_image1original.height - y1last + y2last;
            int xsourcelast = tvector[tvector.Length - 1].vec.X;
            // With a single vector, distlast equals the height and the slope is 0, so every row
            // gets that vector.
            float slopeXlast = (float)(tvector[0].vec.X - xsourcelast) / distlast;
            int ysourcelast = tvector[tvector.Length - 1].vec.Y;
            float slopeYlast = (float)(tvector[0].vec.Y - ysourcelast) / distlast;
            int n3 = 0;
            for (int m = y1last; m < clsPPImages.m_image1original.height; m++)
            {
                lastline[m].X = tvector[tvector.Length - 1].vec.X + n3 * slopeXlast;
                lastline[m].Y = tvector[tvector.Length - 1].vec.Y + n3 * slopeYlast;
                n3++;
            }
            // The step count continues from the bottom run, so in the example above row 0 gets
            // step 100 (X about 5.33) and row 49 step 149 (X about 6.97).
            for (int m = 0; m < y2last; m++)
            {
                lastline[m].X = tvector[tvector.Length - 1].vec.X + n3 * slopeXlast;
                lastline[m].Y = tvector[tvector.Length - 1].vec.Y + n3 * slopeYlast;
                n3++;
            }            

            return lastline;
        }

        /// <summary>
        /// Builds a per-pixel, per-channel brightness correction for image 2 and applies it with
        /// ChangeBrightness. Column 0 follows brightness differences sampled at the seam with image
        /// 1, and five anchor columns measure the stripe's own brightness across its width; the two
        /// are blended so the correction fades toward the right edge. translation must hold a value
        /// for every row, and samplenumber names the log file and enables comparison with the
        /// previous stripe.
        /// </summary>
        private void CalcBrightnessdiff(tvec[] tvector, PointF[] translation, int brightnesswidth, int samplenumber)
        {
            // The number of anchor columns across the width, and the largest change allowed
            // between neighbouring anchors.
            int columns = 5;
            int maxdifference = 20;
            int changecounter = 0;
            int width = clsPPImages.m_image2original.width;
            int height = clsPPImages.m_image2original.height;
            // ai1 is the output field; until the last step only its column 0 is used, holding the
            // seam correction for each row.
            float[,,] ai1 = new float[height, width, 3];
            float[,,] aio = new float[height, columns, 3];
            // aio2 is a copy, so the later in-place edits of aio never change m_aio2, even after
            // aio is replaced by aio2; on the first call it is all zeros.
            float[,,] aio2 = (m_aio2 != null) ? (float[,,])m_aio2.Clone() : new float[height, columns, 3];

            SortedList sl = new SortedList();
            
            float[, ,] brightness = clsPPImages.m_image2original.GetBrightness();

            int width2 = 10;
            int rwidth = width2 / 2;
            float[] a2 = new float[width2];

            // Example: width 400 gives anchor columns 5, 100, 200, 300 and 395; the ends sit
            // rwidth inside the edges so the 10-pixel sample window fits.
            int[] positions = new int[columns];
            for (int i = 1; i < columns - 1; i++)
            {                
                positions[i] = (i) * width / (columns - 1);
            }
            positions[0] = rwidth;
            positions[columns - 1] = width - rwidth;

            //sort tvector in sortedlist (y -> brightnessdiffs)
            for (int i = 0; i < tvector.Length; i++)
            {
                // SortedList orders samples by row and throws on a repeated row, so all sample
                // rows must be distinct.
                sl.Add(tvector[i].yPos, tvector[i].brightnessdiff);
            }


            // Wherever two samples are more than two templates apart, extra sample rows are added
            // evenly between them so the correction does not run across long gaps. Example: dist
            // 250 with maxsamplegap 40 gives add 7, so 6 extra rows spaced 35 apart.
            int maxsamplegap = 2 * m_config.templatesize;
            for (int i = 0; i < tvector.Length - 1; i++)
            {
                int dist = tvector[i + 1].yPos - tvector[i].yPos;
                if (dist > maxsamplegap)
                {
                    int add = (int)(Math.Floor(((float)dist / maxsamplegap)) + 1);                    
                    for (int j = 1; j < add; j++)
                    {
                        int n = tvector[i].yPos + (dist / add) * j;                        
                        Rectangle rect0 = new Rectangle(1, n, brightnesswidth, brightnesswidth);
                        Rectangle rect1 = new Rectangle(clsPPImages.m_image1original.width - m_config.overlap + 1 + (int)translation[n].X, n + (int)translation[n].Y, brightnesswidth, brightnesswidth);
                        sl.Add(n, clsPPImages.m_image1original.GetBrightnessDiff(clsPPImages.m_image2original, rect1, rect0));
                    }
                }
            }

            // Extra samples read image 1 at the overlap column shifted by that row's interpolated
            // translation, and image 2 at column 1. dist1 is the gap from the last sample to
            // height - templatesize.
            int dist1 = clsPPImages.m_image1original.height - m_config.templatesize - tvector[tvector.Length - 1].yPos;
            if (dist1 > maxsamplegap)
            {
                int add = (int)(Math.Floor(((float)dist1 / maxsamplegap)) + 1);
                for (int j = 1; j < add; j++)
                {
                    int n = tvector[tvector.Length - 1].yPos + (dist1 / add) * j;
                    Rectangle rect0 = new Rectangle(1, n, brightnesswidth, brightnesswidth);
                    Rectangle rect1 = new Rectangle(clsPPImages.m_image1original.width - m_config.overlap + 1 + (int)translation[n].X, n + (int)translation[n].Y, brightnesswidth, brightnesswidth);
                    sl.Add(n, clsPPImages.m_image1original.GetBrightnessDiff(clsPPImages.m_image2original, rect1, rect0));
                }
            }

            // dist2 is the gap above the first sample, filled from row 0 downward.
            int dist2 = tvector[0].yPos;
            if (dist2 > maxsamplegap)
            {
                int add = (int)(Math.Floor(((float)dist2 / maxsamplegap)) + 1);
                for (int j = 1; j < add; j++)
                {
                    int n = (dist2 / add) * j;
                    Rectangle rect0 = new Rectangle(1, n, brightnesswidth, brightnesswidth);
                    Rectangle rect1 = new Rectangle(clsPPImages.m_image1original.width - m_config.overlap + 1 + (int)translation[n].X, n + (int)translation[n].Y, brightnesswidth, brightnesswidth);
                    sl.Add(n, clsPPImages.m_image1original.GetBrightnessDiff(clsPPImages.m_image2original, rect1, rect0));
                }
            }

            //interplolate between values
            for (int color = 0; color < 3; color++)
            {
                // Interpolates the sampled differences linearly into column 0, then applies the
                // same cyclic wrap as InterpolateFirstColumn to the rows after the last and before
                // the first sample.
                for (int i = 0; i < sl.Count - 1; i++)
                {
                    int n1 = (int)sl.GetKey(i);
                    int n2 = (int)sl.GetKey(i + 1);
                    int n = n2 - n1;
                    float slopeoffset = ((float[])sl.GetByIndex(i))[color];
                    float slope = (((float[])sl.GetByIndex(i + 1))[color] - slopeoffset) / n;
                    int ii = 0;
                    for (int j = n1; j < n2; j++)  // this goes from 0 to n - 1
                    {
                        ai1[j, 0, color] = ((float[])sl.GetByIndex(i))[color] + ii * slope;
                        ii++;
                    }
                }

                //INTERPOL TO FIRST
                int y1last = (int)sl.GetKey(sl.Count - 1);
                int y2last = (int)sl.GetKey(0);
                int nlast = clsPPImages.m_image1original.height - y1last + y2last;
                float slopeofflast = ((float[])sl.GetByIndex(sl.Count - 1))[color];
                float slopelast = (((float[])sl.GetByIndex(0))[color] - slopeofflast) / nlast;
                int ii1 = 0;
                for (int j = y1last; j < clsPPImages.m_image1original.height; j++)
                {
                    ai1[j, 0, color] = ((float[])sl.GetByIndex(sl.Count - 1))[color] + ii1 * slopelast;
                    ii1++;
                }
                for (int j = 0; j < y2last; j++)
                {
                    ai1[j, 0, color] = ((float[])sl.GetByIndex(sl.Count - 1))[color] + ii1 * slopelast;
                    ii1++;
                }


                //filter vertically
                width2 = 80;
                rwidth = width2 / 2;
                //first column
                float[] b = new float[height];
                for (int j = 0; j < height; j++)
                {
                    b[j] = ai1[j, 0, color];
                }
                float avgcolored = 0;
                int number = 0;

                // Sums rows -40 through 40, wrapped cyclically, for row 0. A single add or
                // subtract of height assumes the height exceeds the window radius.
                for (int i = -rwidth; i <= rwidth; i++)
                {
                    number = i;
                    if (number < 0)
                    {
                        number += height;
                    }
                    else if (number >= height)
                    {
                        number -= height;
                    }
                    avgcolored += b[number];
                }
                // The window covers the 81 rows from -rwidth to rwidth.
                ai1[0, 0, color] = avgcolored / (width2 + 1);

                // Running sum: max and min index the row leaving and the row entering the window.
                // For row 1, max becomes height - 40 (row -40) and min 41.
                int max = -rwidth - 1 + height;
                int min = rwidth;
                for (int j = 1; j < height; j++)
                {
                    max++;
                    min++;
                    if (max < 0)
                    {
                        max += height;
                    }
                    else if (max >= height)
                    {
                        max -= height;
                    }
                    if (min < 0)
                    {
                        min += height;
                    }
                    else if (min >= height)
                    {
                        min -= height;
                    }
                    avgcolored -= b[max];
                    avgcolored += b[min];
                    ai1[j, 0, color] = avgcolored / (width2 + 1);
                }


                // The anchor sample window is 10 pixels wide, centred on each anchor.
                width2 = 2 * positions[0];
                rwidth = width2 / 2;
                // Factors for extending the outer anchors outward to the image edges. Example:
                // anchors at 5 and 100 give 5/95.
                float prefstart = (float)rwidth / (positions[1] - positions[0]);
                float prefend = (float)rwidth / (positions[columns - 1] - positions[columns - 2]);

                //calc avgcolors
                for (int j = 0; j < height; j++)
                {
                    for (int n = 0; n < columns; n++)
                    {
                        // Combsort's value over the 10 brightness samples around anchor n becomes
                        // that anchor's brightness for this row.
                        for (int m = positions[n] - rwidth; m < positions[n] + rwidth; m++)
                        {
                            a2[m - positions[n] + rwidth] = brightness[j, m, color];
                        }
                        aio[j, n, color] = clsMath.Combsort(a2);
                    }
                    // Example: first two anchors 110 and 120 with factor 5/95 move the first
                    // anchor to about 109.47.
                    aio[j, 0, color] -= (aio[j, 1, color] - aio[j, 0, color]) * prefstart;
                    aio[j, columns - 1, color] += (aio[j, columns - 1, color] - aio[j, columns - 2, color]) * prefend;
                    // Each anchor becomes the rightmost anchor minus itself. The rightmost is
                    // processed last, so the others use its unchanged value and it ends at 0.
                    // Example: anchors 109, 120, 140 become 31, 20, 0.
                    for (int n = 0; n < columns; n++)
                    {
                        aio[j, n, color] -= aio[j, columns - 1, color];                        
                        aio[j, n, color] *= -1;
                    }                    
                }

                //remove extreme values
                                                                  
                width2 = 120;
                // Smooths anchors 0 to 3 over 121 rows with the same cyclic running sum, reading
                // from the copy in values so averaged rows do not feed back. The rightmost anchor
                // is left out, being 0 in every row.
                rwidth = width2 / 2;
                float[,] values = new float[height, columns];

                for (int n = 0; n < columns - 1; n++)
                {
                    for (int y = 0; y < height; y++)
                    {
                        values[y, n] = aio[y, n, color];
                    }
                }

                for (int n = 0; n < columns - 1; n++)
                {
                    avgcolored = 0;
                    for (int i = -rwidth; i <= rwidth; i++)
                    {
                        number = i;
                        if (number < 0)
                        {
                            number += height;
                        }
                        else if (number >= height)
                        {
                            number -= height;
                        }
                        avgcolored += values[number, n];
                    }
                    aio[0, n, color] = avgcolored / (width2 + 1);

                    max = -rwidth - 1 + height;
                    min = rwidth;
                    for (int i = 1; i < height; i++)
                    {
                        max++;
                        min++;
                        if (max < 0)
                        {
                            max += height;
                        }
                        else if (max >= height)
                        {
                            max -= height;
                        }
                        if (min < 0)
                        {
                            min += height;
                        }
                        else if (min >= height)
                        {
                            min -= height;
                        }
                        avgcolored -= values[max, n];
                        avgcolored += values[min, n];
                        aio[i, n, color] = avgcolored / (width2 + 1);
                    }

                }

            }

            

            // Compares against the previous stripe's anchors (aio2) and falls back to them when
            // more than height anchor values jump by over 40.
            if (samplenumber > 1)
            {
                // Only channel 0 is compared, and only when samplenumber is above 1.
                for (int i = 0; i < height; i++)
                {
                    for (int n = 0; n < columns; n++)
                    {
                        if (Math.Abs(aio[i, n, 0] - aio2[i, n, 0]) > 40) changecounter++;
                    }
                }
            }
            // Example: height 1000 with five anchors gives 5000 values, so more than 1000 jumps
            // keep the previous anchors and leave m_aio2 unchanged. Otherwise the new anchors are
            // stored before the blend below changes them.
            if (changecounter > height)
            {
                aio = aio2;
            }
            else
            {
                m_aio2 = (float[,,])aio.Clone();
            }
            
            for (int color = 0; color < 3; color++)
            {
                for (int i = 0; i < height; i++)
                {
                    // diff is the seam correction minus anchor 0. Adding it with weights 4/4, 3/4,
                    // 2/4 and 1/4 to anchors 0 to 3 makes anchor 0 equal the seam value and leaves
                    // the rightmost anchor as it is. Example: diff 8 adds 8, 6, 4, 2 and 0.
                    float diff = ai1[i, 0, color] - aio[i, 0, color];
                    for (int n = 0; n < columns - 1; n++)
                    {
                        aio[i, n, color] += ((columns - 1) - n) * (diff / ((columns - 1)));
                    }

                    // For channels 1 and 2, anchor 0 is held within -10 to 10 through
                    // clsMath.Clamp.
                    if (color == 1 || color == 2)
                    {
                        aio[i, 0, color] = clsMath.Clamp(aio[i, 0, color], -10f, 10f);
                    }

                    //clamp                    
                    for (int n = 1; n < columns - 1; n++)
                    {
                        // Each of anchors 1 to 3 may differ from the one before by at most 20, so
                        // 10 followed by 35 becomes 30. The rightmost anchor is not limited.
                        if (Math.Abs(aio[i, n, color] - aio[i, n - 1, color]) > maxdifference)
                        {
                            aio[i, n, color] =
                                Math.Sign(aio[i, n, color] - aio[i, n - 1, color]) * maxdifference + aio[i, n - 1, color];
                        }
                    }
                }
            }

            //interplolate between values
            positions[0] = 1;
            // The outer anchors move to columns 1 and width, so the interpolation covers every
            // column from 1 to width - 1, with column 0 taken from anchor 0.
            positions[columns - 1] = width;
            for (int color = 0; color < 3; color++)
            {
                for (int i = 0; i < height; i++)
                {
                    ai1[i, 0, color] = aio[i, 0, color];
                    for (int n = 0; n < columns - 1; n++)
                    {
                        // Every segment uses positions[1] as its length, and each column steps
                        // down from the one before. Example: anchors 20 and 10 with positions[1]
                        // of 100 give 0.1 per column.
                        float slope = (aio[i, n, color] - aio[i, n + 1, color]) / (positions[1]);
                        for (int j = positions[n]; j < positions[n + 1]; j++)
                        {
                            ai1[i, j, color] = ai1[i, j - 1, color] - slope;
                        }
                    }
                }
            }

            // Applies the finished field to image 2, which the later blending uses.
            clsPPImages.m_image2original.ChangeBrightness(ai1);                               
            
            
            if (m_config.writeLogFiles)
            {
                // Writes channel 0 of the field, one row per line, to a CSV named after
                // samplenumber under the config path.
                StreamWriter sw = new StreamWriter(m_config.path + @"\brightness" + samplenumber.ToString() + ".csv");
                for (int i = 0; i < height; i++)
                {
                    for (int j = 0; j < width; j++)
                    {
                        sw.Write(ai1[i, j, 0].ToString() + ";");
                    }
                    sw.WriteLine();
                }
                sw.Close();
            }        
        }

        //return PointF array with opticalflow information
        public PointF[,] CalculateOpticalFlowfield(int samplenumber)
        {            
            // Must follow Match. Verifies the matches, interpolates a translation per row,
            // corrects brightness and updates overlap. It returns a height x yBuckets array
            // holding, for each output pixel, a position in image 2's coordinates.
            Stopwatch sw = new Stopwatch();
            sw.Start();
            PointF[,] opticalflow;

            int width = clsPPImages.m_image2original.width;
            int height = clsPPImages.m_image2original.height;
            PointF[] lastline = new PointF[height];
            
            int brightnesswidth = 3;
            tvec[] tvector = VerifyMatching(brightnesswidth);

            // Integer division: with 10 templates, fewer than 2 verified matches count as failure.
            if (tvector.Length < m_config.numberofTemplates / 4)
            {
                if (m_config.consoleoutput) Console.WriteLine("NO TRANSLATIONVECTORS CALCULATED!!!!");
                for (int i = 0; i < height; i++)
                {
                    lastline[i].X = 0;
                    lastline[i].Y = 0;
                }

                // Fallback: zero translation for every row, and two samples at rows 50 and height
                // - 50 measured at the unshifted overlap, so the brightness correction still runs.
                tvector = new tvec[2];
                tvector[0].yPos = 50;
                tvector[1].yPos = height - 50;
                for (int i = 0; i < tvector.Length; i++)
                {
                    tvector[i].vec = new Point(0, 0);
                    Rectangle rect1 = new Rectangle(1, tvector[i].yPos, brightnesswidth, brightnesswidth);
                    Rectangle rect2 = new Rectangle(clsPPImages.m_image1original.width - m_config.overlap + 1, tvector[i].yPos, brightnesswidth, brightnesswidth);
                    tvector[i].brightnessdiff = clsPPImages.m_image1original.GetBrightnessDiff(clsPPImages.m_image2original, rect2, rect1);
                }
                CalcBrightnessdiff(tvector, lastline, brightnesswidth, samplenumber);
                // notranslation is read by BlendImage in ConnectStripes for this stripe.
                m_config.notranslation = true;
            }
            else
            {
                m_config.notranslation = false;
                lastline = InterpolateFirstColumn(tvector);
                CalcBrightnessdiff(tvector, lastline, brightnesswidth, samplenumber);
            }

            float[] linex = new float[height];
            for (int i = 0; i < height; i++)
            {
                linex[i] = lastline[i].X;
            }
            // clsMath.Combsort's value over all row X shifts is treated as the minimum.
            float minimum = clsMath.Combsort(linex);          
            // The overlap change persists in the config, so the next Match uses it for the
            // translation base.
            m_config.overlap -= (int)minimum;
            m_config.WriteToLogfile(m_config.overlap.ToString() + ";");

            float maxwidthempty = float.MaxValue;
            for (int i = 0; i < height; i++)
            {
                // After the shift, maxwidthempty holds the smallest remaining X.
                lastline[i].X -= (int)minimum;
                if (lastline[i].X < maxwidthempty) maxwidthempty = lastline[i].X;
            }
            if (m_config.consoleoutput) Console.WriteLine("Overlap = " + m_config.overlap.ToString());

            //using max-width
            float maxwidth = width - maxwidthempty;

            // The number of output columns, taken from the widest row. Example: width 400 and
            // smallest X 10 give 390.
            int yBuckets = (int)Math.Ceiling(maxwidth);
            float skip = width / maxwidth;
            float skipOffset = width / maxwidth / 2;
            opticalflow = new PointF[height, yBuckets];
            float translation = 0;
            float yValue = 0;
            for (int i = 0; i < height; i++)
            {
                // Each row spreads its Y shift evenly across the columns, so the rightmost column
                // sits at row i and the leftmost at i minus the shift.
                translation = lastline[i].Y / (yBuckets - 1);
                maxwidth = width - lastline[i].X;
                // Per row, width source pixels are spread over width - X columns, filled from the
                // right; skip is the source step per column and skipOffset half of it. Example:
                // width 400 and X 10 give skip about 1.0256 and a rightmost X of about 398.99.
                skip = width / maxwidth;
                skipOffset = width / maxwidth / 2;
                for (int j = yBuckets - 1; j >= 0; j--)
                {
                    if (j == yBuckets - 1)
                    {
                        opticalflow[i, j].X = width - 0.5F - skipOffset;
                    }
                    else
                    {
                        opticalflow[i, j].X = opticalflow[i, j + 1].X - skip;
                    }
                    yValue = i - ((yBuckets - 1) - j) * translation;
                    // Y positions outside the image wrap by one height, in line with the cyclic
                    // row treatment elsewhere.
                    if (yValue < 0)
                    {
                        opticalflow[i, j].Y = yValue + height;
                    }
                    else if (yValue > height)
                    {
                        opticalflow[i, j].Y = yValue - height;
                    }
                    else
                    {
                        opticalflow[i, j].Y = yValue;
                    }
                }
            }                                

            if (m_config.writeLogFiles)
            {
                // Writes the X and Y parts of the field to two CSV files named after samplenumber.
                StreamWriter sw1 = new StreamWriter(m_config.path + @"\opticalflowX" + samplenumber.ToString() + ".csv");
                StreamWriter sw2 = new StreamWriter(m_config.path + @"\opticalflowY" + samplenumber.ToString() + ".csv");
                for (int i = 0; i < height; i++)
                {
                    for (int j = 0; j < yBuckets; j++)
                    {                        
                        sw1.Write(opticalflow[i, j].X.ToString() + ";");
                        sw2.Write(opticalflow[i, j].Y.ToString() + ";");
                    }
                    sw1.WriteLine();
                    sw2.WriteLine();
                }
                sw1.Close();
                sw2.Close();
            }       
                        
            double time = sw.ElapsedMilliseconds;
            if (m_config.consoleoutput)
            {
                Console.WriteLine("Time for opticalflow:    {0,4}ms", (int)(time));
            }            
            m_config.WriteToLogfile(((int)time).ToString() + ";");
            return opticalflow;
        }

    }
}
