/*
 * Keeps two numbered lists of rectangles over an image of fixed width and height: zones to search
 * and zones kept out of the search. Each rectangle is keyed by the list's count when it is added,
 * so keys run 0, 1, 2 in insertion order, and clearSearchzone makes numbering restart at 0.
 * AddSearchzone makes its rectangle a search zone and restricts the full-width bands above and
 * below it, while AutoSearchZone does the reverse, restricting one band and searching the rest.
 */
using System;
using System.Collections;
using System.Linq;
using System.Drawing;
using TORLATIX.Tech;

public class clsPPSearchzone
{
    private Hashtable m_restrictedzone;
    private Hashtable m_searchzone;
    private int m_width, m_height;

    public Hashtable restrictedzone
    {
        get { return m_restrictedzone; }
    }
    public Hashtable searchzone
    {
        get { return m_searchzone; }
    }

    public clsPPSearchzone()
    {
        m_width = 0;
        m_height = 0;

        m_searchzone = new Hashtable();
        m_restrictedzone = new Hashtable();
    }
    public clsPPSearchzone(int width, int height)
    {
        m_width = width;
        m_height = height;

        m_searchzone = new Hashtable();
        m_restrictedzone = new Hashtable();
    }

    public void AddSearchzone(Rectangle newsearchzone)
    {
        m_searchzone.Add(m_searchzone.Count, newsearchzone);
        // With width 100, height 400 and a zone at Y 50 of height 100, the restricted bands are
        // (0,0,100,50) and (0,150,100,250).
        m_restrictedzone.Add(m_restrictedzone.Count, new Rectangle(0, 0, m_width, newsearchzone.Y));
        m_restrictedzone.Add(m_restrictedzone.Count, new Rectangle(0, newsearchzone.Y + newsearchzone.Height, m_width, m_height - (newsearchzone.Y + newsearchzone.Height)));
    }

    public void AutoSearchZone(int starthour, float waterwidth)
    {
        // The band height scales with waterwidth: 1.5 on a 600-pixel image gives 150. starthour
        // must not be negative, because a negative remainder would be a negative table index.
        int zoneheight = (int)(waterwidth / 6f * m_height);
        int searchpoint = (int)(cAnalyserConsts.TIME2PIXEL[starthour % 12] * m_height - (zoneheight) / 2);

        if (searchpoint >= 0 && searchpoint + zoneheight < m_height)
        {
            m_restrictedzone.Add(m_restrictedzone.Count, new Rectangle(0, searchpoint, m_width, zoneheight));
            m_searchzone.Add(m_searchzone.Count, new Rectangle(0, 0, m_width, searchpoint));
            m_searchzone.Add(m_searchzone.Count, new Rectangle(0, searchpoint + zoneheight, m_width, m_height - (searchpoint + zoneheight)));
        }
        else
        {
            // A band crossing an edge wraps: with height 600, band 150 and searchpoint -30,
            // searchpoint becomes 570, rows 570-599 and 0-119 are restricted and rows 120-569
            // searched; searchpoint 500 restricts 500-599 and 0-49.
            if (searchpoint < 0) searchpoint += m_height;

            m_restrictedzone.Add(m_restrictedzone.Count, new Rectangle(0, 0, m_width, zoneheight - (m_height - searchpoint)));
            m_restrictedzone.Add(m_restrictedzone.Count, new Rectangle(0, searchpoint, m_width, m_height - searchpoint));
            m_searchzone.Add(m_searchzone.Count, new Rectangle(0, zoneheight - (m_height - searchpoint), m_width, m_height - zoneheight));
        }
    }

    public void clearSearchzone()
    {
        m_restrictedzone.Clear();
        m_searchzone.Clear();
    }
}
