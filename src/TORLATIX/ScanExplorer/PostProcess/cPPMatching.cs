/*
 * Holds the rectangles and score of one template match and decides whether it counts as an inlier.
 * The caller fills the template, search area, search result and translation vector through the
 * Create methods and sets m_probability directly. IsInlier then checks the result against
 * thresholds from the shared clsPPConfigParams and against the X positions of the neighbouring
 * matches.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using TORLATIX.ScanEx.Base;

namespace TORLATIX.ScanExplorer.PostProcess
{
    class cPPMatching
    {
        Rectangle m_template;
        public Rectangle template 
        {
            get{ return m_template; }
        }
        Rectangle m_searcharea;
        public Rectangle searcharea
        {
            get { return m_searcharea; }
        }
        Rectangle m_searchresult;
        public Rectangle searchresult
        {
            get { return m_searchresult; }
            set { m_searchresult = value; }
        }
        Point m_translationvector;
        public Point translationvector 
        {
            get { return m_translationvector; }
        }
        /// <summary>
        /// Match score that IsInlier compares with config.probability; it is public, set by the
        /// caller, and zero until then.
        /// </summary>
        public float m_probability;

        clsPPConfigParams m_config;


        public cPPMatching(clsPPConfigParams config)
        {
            m_config = config;
        }
        /// <summary>
        /// True when the match is accepted: its probability is above the threshold, its X is within
        /// deviationglobal of the median, and it is within deviationlocal of at least one
        /// neighbour.
        /// </summary>
        public bool IsInlier(int median, cPPMatching left, cPPMatching right)
        {
            // Both tests are strict: with median 100 and deviationglobal 15, an X of 114 passes
            // and 115 fails.
            if (m_probability > m_config.probability && (Math.Abs(m_searchresult.X - median) < m_config.deviationglobal))
            { 
                // left and right are dereferenced, so neither may be null. With deviationlocal 5,
                // an X of 50 and a left X of 46 pass without right being checked.
                if (Math.Abs(left.searchresult.X - m_searchresult.X) < m_config.deviationlocal || Math.Abs(m_searchresult.X - right.searchresult.X) < m_config.deviationlocal)
                { 
                    return true;
                }
            }
            return false;
        }
        public void CreateTemplate(int x, int y, int width, int height)
        {
            m_template = new Rectangle(x, y, width, height);
        }
        public void CreateSearcharea(int x, int y, int width, int height)
        {
            m_searcharea = new Rectangle(x, y, width, height);
        }
        public void CreateSearchresult(int x, int y, int width, int height)
        {
            m_searchresult = new Rectangle(x, y, width, height);
        }
        public void CreateTranslationvector(int x, int y)
        {
            m_translationvector = new Point(x, y);
        }
    }   
}
