/*
 * Carries one finished output region to the queue consumer. It holds the bitmap and the rectangle
 * to take from it, along with the target width and the file number. It also holds the begin and
 * end distances truncated to whole millimetres, the sharpen flag, the path and the compression
 * setting. ConnectStripes fills it from the config, and the second constructor assigns every field
 * from another instance.
 */
using System.Drawing;
using TORLATIX.ScanEx.Base;

namespace TORLATIX.ScanExplorer.PostProcess
{
    public class clsPPOutputImageObject
    {
        public clsBMP m_output;
        public Rectangle m_region;
        public int m_destwidth;
        public int m_filenumber;
        public int m_distMMbegin;
        public int m_distMMend;
        public bool m_sharpen;
        public string m_path;
        public int m_compression;

        public clsPPOutputImageObject(clsBMP output, Rectangle region, int destwidth, int filenumber, int distMMbegin, int distMMend, bool sharpen, string path, int compression)
        {
            this.m_output = output;
            this.m_region = region;
            this.m_destwidth = destwidth;
            this.m_filenumber = filenumber;
            this.m_distMMbegin = distMMbegin;
            this.m_distMMend = distMMend;
            this.m_sharpen = sharpen;
            this.m_path = path;
            this.m_compression = compression;
        }
        public clsPPOutputImageObject(clsPPOutputImageObject outputimageobject)
        {
            this.m_output = outputimageobject.m_output;
            this.m_region = outputimageobject.m_region;
            this.m_destwidth = outputimageobject.m_destwidth;
            this.m_filenumber = outputimageobject.m_filenumber;
            this.m_distMMbegin = outputimageobject.m_distMMbegin;
            this.m_distMMend = outputimageobject.m_distMMend;
            this.m_sharpen = outputimageobject.m_sharpen;
            this.m_path = outputimageobject.m_path;
            this.m_compression = outputimageobject.m_compression;
        }
    }
}
